/*
 * Lets the player keep more distinct foods active at once than the game's fixed three, and widens
 * the food display to match. Awake binds an on/off switch and a count, then applies every
 * HarmonyPatch class in the assembly. Limite turns those settings into a slot count between 3 and
 * 8. Both eating methods are rewritten so that each literal 3 becomes a call to Limite. The HUD
 * prefix clones the last food slot, once per HUD instance, until the icon, bar and time arrays
 * reach that count.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SeisComidas
{
    [BepInPlugin("renrivo.SeisComidas", "Seis Comidas", "1.0.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Read by Limite and by the HUD prefix; it stays null until Awake binds it, which Limite
        /// checks for.
        /// </summary>
        public static ConfigEntry<bool> Ligado;
        /// <summary>
        /// Desired number of distinct foods; the description declares 3 to 8 as the accepted range,
        /// and Limite clamps to that range again.
        /// </summary>
        public static ConfigEntry<int> Comidas;

        private void Awake()
        {
            Ligado = Config.Bind("Geral",
                "Ligado",
                true,
                "Ate seis comidas diferentes ao mesmo tempo. A mesma comida continua uma vez. " +
                "E de cliente. So no seu jogo.");

            Comidas = Config.Bind("Geral",
                "Comidas",
                6,
                new ConfigDescription("Quantas comidas diferentes ao mesmo tempo.",
                    new AcceptableValueRange<int>(3, 8)));

            // Binding comes first so both entries exist before any patched method can call Limite
            // or the prefix.
            new Harmony("renrivo.SeisComidas").PatchAll();
            Logger.LogInfo("Seis Comidas 1.0.1");
        }

        // A quantidade configurada, entre 3 e 8. Desligado, fica o 3 do jogo.
        public static int Limite()
        {
            // When the switch is off, the game's own value of 3 comes back, so the rewritten
            // methods behave as before.
            if (Ligado == null || !Ligado.Value) return 3;
            int quer = Comidas.Value;
            // Clamps whatever the entry holds; for example, 10 gives 8 and 1 gives 3.
            if (quer < 3) return 3;
            if (quer > 8) return 8;
            return quer;
        }
    }

    // Cada constante 3 vira uma chamada ao limite configurado.
    public static class TrocaTres
    {
        /// <summary>
        /// Streams the method body unchanged except that each ldc.i4.3 is swapped for a call to
        /// Limite. A static method returning int leaves an int on the stack just as the constant
        /// did, so the surrounding IL stays valid. Only the short ldc.i4.3 opcode is matched, not
        /// ldc.i4 or ldc.i4.s carrying 3.
        /// </summary>
        public static IEnumerable<CodeInstruction> Troca(IEnumerable<CodeInstruction> instructions)
        {
            var limite = AccessTools.Method(typeof(Plugin), "Limite");
            foreach (var i in instructions)
            {
                if (i.opcode != OpCodes.Ldc_I4_3) { yield return i; continue; }
                var novo = new CodeInstruction(OpCodes.Call, limite);
                novo.labels.AddRange(i.labels);   // os saltos que caiam no 3 caem na chamada
                // Exception block markers move too, so a try or catch that began at the constant
                // now begins at the call.
                novo.blocks.AddRange(i.blocks);
                yield return novo;
            }
        }
    }

    /// <summary>
    /// Both eating methods share the same rewrite, so the limit checked before eating and the one
    /// used while eating stay equal.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.CanEat))]
    public static class PodeComer
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) =>
            TrocaTres.Troca(instructions);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
    public static class Come
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) =>
            TrocaTres.Troca(instructions);
    }

    [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
    public static class Mostra
    {
        // Quando o Hud troca, tenta de novo.
        static int hudId = 0;
        /// <summary>
        /// Set when a slot copy lacks its icon, bar or time; it blocks further growth until a HUD
        /// with a different instance id appears.
        /// </summary>
        static bool parou = false;

        static void Prefix(Hud __instance)
        {
            if (!Plugin.Ligado.Value) return;

            // A new HUD object gets a new instance id, which clears the stop flag and allows one
            // fresh attempt.
            int id = __instance.GetInstanceID();
            if (id != hudId) { hudId = id; parou = false; }
            if (parou) return;

            int quer = Plugin.Limite();

            var icones = __instance.m_foodIcons;
            var barras = __instance.m_foodBars;
            var tempos = __instance.m_foodTime;
            if (icones == null || barras == null || tempos == null) return;
            // Once the arrays are big enough, nothing is cloned again; lowering the count never
            // shrinks them.
            if (icones.Length >= quer) return;
            // At least two entries are needed because the spacing for new slots is the offset
            // between the last two.
            if (icones.Length < 2 || barras.Length < 2 || tempos.Length < 2) return;

            // Os tres arrays precisam ter o mesmo tamanho.
            if (icones.Length != barras.Length || icones.Length != tempos.Length) return;

            Crescer(__instance, quer, icones, barras, tempos);
        }

        /// <summary>
        /// Works on list copies and writes them back only at the end, so each HUD field is replaced
        /// in one assignment even when growth stops early.
        /// </summary>
        static void Crescer(Hud hud, int quer, Image[] icones, Image[] barras, TMP_Text[] tempos)
        {
            var novosIcones = new List<Image>(icones);
            var novasBarras = new List<Image>(barras);
            var novosTempos = new List<TMP_Text>(tempos);

            int n = icones.Length;

            // A raiz de cada uma das duas ultimas comidas.
            Transform a = Raiz(icones[n - 2].transform, barras[n - 2].transform, tempos[n - 2].transform, icones[n - 1].transform);
            // Each root must hold its own slot's icon, bar and time but not the neighbour's icon.
            // Equal roots mean the two slots share no separate parent and cannot be copied as a
            // group.
            Transform b = Raiz(icones[n - 1].transform, barras[n - 1].transform, tempos[n - 1].transform, icones[n - 2].transform);

            if (a != null && b != null && a != b)
                CrescerJunto(quer, novosIcones, novasBarras, novosTempos, icones[n - 1], barras[n - 1], tempos[n - 1], a, b);
            else
                CrescerSolto(quer, novosIcones, novasBarras, novosTempos, icones, barras, tempos);

            // If CrescerJunto stops early, the slots added before the failing copy are still kept
            // here.
            hud.m_foodIcons = novosIcones.ToArray();
            hud.m_foodBars = novasBarras.ToArray();
            hud.m_foodTime = novosTempos.ToArray();
        }

        // Copia o objeto inteiro de uma comida. Se faltar um pedaco na copia, para.
        static void CrescerJunto(int quer, List<Image> novosIcones, List<Image> novasBarras, List<TMP_Text> novosTempos,
            Image iconeBase, Image barraBase, TMP_Text tempoBase, Transform raizA, Transform raizB)
        {
            // Paths are taken relative to the last slot's root so the same names can be looked up
            // inside each clone.
            string cI = Caminho(raizB, iconeBase.transform);
            string cB = Caminho(raizB, barraBase.transform);
            string cT = Caminho(raizB, tempoBase.transform);

            Vector3 passo = raizB.localPosition - raizA.localPosition;
            // Roots closer than 0.1 units give no usable spacing, so a fixed step of 36 units
            // downward is used.
            if (passo.sqrMagnitude < 0.01f) passo = new Vector3(0f, -36f, 0f);

            int n = novosIcones.Count;
            // With n = 3 and quer = 6, i runs 3, 4, 5, giving k = 1, 2, 3, which places clones
            // one, two and three steps past the last root.
            for (int i = n; i < quer; i++)
            {
                int k = i - (n - 1);   // quantas comidas novas depois da ultima
                // The whole root is cloned under the same parent, so all of its children carry
                // over.
                var copia = UnityEngine.Object.Instantiate(raizB.gameObject, raizB.parent);
                copia.name = "seiscomida_" + i;
                copia.transform.localPosition = raizB.localPosition + passo * k;
                copia.transform.localRotation = raizB.localRotation;
                copia.transform.localScale = raizB.localScale;

                var icone = Imagem(copia.transform, cI);
                var barra = Imagem(copia.transform, cB);
                var tempo = Texto(copia.transform, cT);
                if (icone == null || barra == null || tempo == null)
                {
                    UnityEngine.Object.Destroy(copia);
                    // Stops further attempts on this HUD; clones made in earlier iterations stay
                    // in the lists.
                    parou = true;
                    return;
                }

                novosIcones.Add(icone);
                novasBarras.Add(barra);
                novosTempos.Add(tempo);
            }
        }

        static void CrescerSolto(int quer, List<Image> novosIcones, List<Image> novasBarras, List<TMP_Text> novosTempos,
            Image[] icones, Image[] barras, TMP_Text[] tempos)
        {
            // r is the last index, and new elements are spaced by the offset between entries r - 1
            // and r. With three entries and quer 6, k runs from 1 to 3.
            int r = icones.Length - 1;
            Vector3 passoI = icones[r].rectTransform.localPosition - icones[r - 1].rectTransform.localPosition;
            Vector3 passoB = barras[r].rectTransform.localPosition - barras[r - 1].rectTransform.localPosition;
            Vector3 passoT = tempos[r].rectTransform.localPosition - tempos[r - 1].rectTransform.localPosition;
            if (passoI.sqrMagnitude < 0.01f) passoI = new Vector3(0f, -36f, 0f);
            // Bars and times that have no spacing of their own follow the icon step, which itself
            // falls back to 36 units down.
            if (passoB.sqrMagnitude < 0.01f) passoB = passoI;
            if (passoT.sqrMagnitude < 0.01f) passoT = passoI;

            int n = novosIcones.Count;
            for (int i = n; i < quer; i++)
            {
                int k = i - r;
                // Each piece is cloned on its own under its original's parent, since the pieces
                // share no separate root.
                var icone = UnityEngine.Object.Instantiate(icones[r], icones[r].transform.parent);
                var barra = UnityEngine.Object.Instantiate(barras[r], barras[r].transform.parent);
                var tempo = UnityEngine.Object.Instantiate(tempos[r], tempos[r].transform.parent);

                icone.name = "seisicone_" + i;
                barra.name = "seisbarra_" + i;
                tempo.name = "seistempo_" + i;
                icone.rectTransform.localPosition = icones[r].rectTransform.localPosition + passoI * k;
                barra.rectTransform.localPosition = barras[r].rectTransform.localPosition + passoB * k;
                tempo.rectTransform.localPosition = tempos[r].rectTransform.localPosition + passoT * k;

                novosIcones.Add(icone);
                novasBarras.Add(barra);
                novosTempos.Add(tempo);
            }
        }

        // O pai mais perto do icone que tem a barra e o tempo dentro e nao tem o outro icone.
        static Transform Raiz(Transform icone, Transform barra, Transform tempo, Transform outro)
        {
            // Starts at the icon itself and climbs upward; the first match is the closest
            // ancestor, and null means no level separates the two slots.
            for (Transform t = icone; t != null; t = t.parent)
                if (Debaixo(barra, t) && Debaixo(tempo, t) && !Debaixo(outro, t)) return t;
            return null;
        }

        static bool Debaixo(Transform filho, Transform pai)
        {
            // Counts pai itself as a match, so a transform is under itself.
            for (; filho != null; filho = filho.parent)
                if (filho == pai) return true;
            return false;
        }

        // O caminho de baixo da raiz ate o item.
        static string Caminho(Transform raiz, Transform alvo)
        {
            // An empty path means the target is the root itself; Achar maps it back to the root.
            if (alvo == raiz) return "";
            string r = alvo.name;
            // Builds names from the target upward: root/Panel/Icon yields "Panel/Icon", leaving
            // out the root's own name.
            for (Transform t = alvo.parent; t != null && t != raiz; t = t.parent)
                r = t.name + "/" + r;
            return r;
        }

        static Transform Achar(Transform raiz, string caminho)
        {
            if (caminho == null || caminho.Length == 0) return raiz;
            // Transform.Find takes slash-separated paths relative to raiz and returns null when a
            // level is missing, which the callers treat as a failed copy.
            return raiz.Find(caminho);
        }

        static Image Imagem(Transform raiz, string caminho)
        {
            var t = Achar(raiz, caminho);
            // Null when the path is missing or the object has no Image.
            return t == null ? null : t.GetComponent<Image>();
        }

        static TMP_Text Texto(Transform raiz, string caminho)
        {
            var t = Achar(raiz, caminho);
            return t == null ? null : t.GetComponent<TMP_Text>();
        }
    }
}
