using System;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using SeisComidas;
using UnityEngine;
using Xunit;

// O estado do plug-in e estatico.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SeisComidasTests
{
    // Carrega o plug-in como o BepInEx carrega.
    static void Carrega() => new GameObject("BepInEx").AddComponent<Plugin>();

    /// <summary>
    /// Every food must be accepted, so the count can't exceed the limit in force at the time; foods
    /// are named c0, c1 and so on, so later checks can find them in the HUD.
    /// </summary>
    static Player Jogador(int comidas)
    {
        var p = new GameObject("Player").AddComponent<Player>();
        for (int i = 0; i < comidas; i++) Assert.True(p.EatFood("c" + i));
        return p;
    }

    [Fact]
    public void ConfigELimite()
    {
        // Console output is captured so that the log line written on load can be checked; finally
        // restores the real writer even if loading throws.
        var antes = Console.Out;
        var saida = new StringWriter();
        Console.SetOut(saida);
        try { Carrega(); }
        finally { Console.SetOut(antes); }
        // With no config file, the defaults apply: Ligado is on and the limit is 6.
        Assert.True(Plugin.Ligado.Value);
        Assert.Equal(6, Plugin.Limite());
        Assert.Contains("Seis Comidas 1.0.1", saida.ToString());

        // The stub reads BepInEx/config/<GUID>.cfg under the working folder, so this file feeds
        // Comidas 7 and Ligado false into Bind; deleting it keeps later loads on the defaults.
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/renrivo.SeisComidas.cfg", "[Geral]\nComidas = 7\nLigado = false\n");
        try { Carrega(); }
        finally { File.Delete("BepInEx/config/renrivo.SeisComidas.cfg"); }
        Assert.Equal(7, Plugin.Comidas.Value);
        // When switched off, the limit is expected to be 3 whatever Comidas holds.
        Assert.Equal(3, Plugin.Limite());

        Plugin.Ligado.Value = true;
        Assert.Equal(7, Plugin.Limite());
        // The expected limits hold the count between 3 and 8: a value of 2 rises to 3, and 12
        // drops to 8.
        Plugin.Comidas.Value = 2;
        Assert.Equal(3, Plugin.Limite());
        Plugin.Comidas.Value = 12;
        Assert.Equal(8, Plugin.Limite());
        // A null toggle is expected to act like switched off.
        Plugin.Ligado = null;
        Assert.Equal(3, Plugin.Limite());
    }

    [Fact]
    public void ComeAteOLimite()
    {
        // Jogador(1) has already eaten c0, so eating it again is refused; c1 to c5 then fill the
        // default limit of 6, and c6 is refused.
        Carrega();
        var p = Jogador(1);
        Assert.False(p.CanEat("c0"));
        Assert.False(p.EatFood("c0"));
        for (int i = 1; i < 6; i++)
        {
            Assert.True(p.CanEat("c" + i));
            Assert.True(p.EatFood("c" + i));
        }
        Assert.False(p.CanEat("c6"));
        Assert.False(p.EatFood("c6"));
        Assert.Equal(6, p.m_foods.Count);
    }

    [Fact]
    public void HudCresceAteOLimite()
    {
        Carrega();
        // A fresh Hud is expected to have three slots, which the later tests index from 0 to 2.
        var hud = new GameObject("Hud").AddComponent<Hud>();
        var p = Jogador(6);
        hud.UpdateFood(p);
        Assert.Equal(6, hud.m_foodIcons.Length);
        Assert.Equal(6, hud.m_foodBars.Length);
        for (int i = 0; i < 6; i++)
        {
            // Each food's time text, icon and bar share one row, and rows are expected 36 apart:
            // row 5 sits at -180.
            var raiz = hud.m_foodTime[i].transform.parent;
            Assert.Equal(-36f * i, raiz.localPosition.y);
            Assert.Same(raiz, hud.m_foodIcons[i].transform.parent);
            Assert.Same(raiz, hud.m_foodBars[i].transform.parent);
            Assert.Equal("c" + i, hud.m_foodTime[i].text);
        }

        // When the limit rises to 8, the same Hud grows again, and the eighth row sits at -36 × 7
        // = -252.
        Plugin.Comidas.Value = 8;
        hud.UpdateFood(p);
        Assert.Equal(8, hud.m_foodTime.Length);
        Assert.Equal(-252f, hud.m_foodTime[7].transform.parent.localPosition.y);
    }

    [Fact]
    public void RaizDivididaCresceSolta()
    {
        Carrega();
        var hud = new GameObject("Hud").AddComponent<Hud>();
        // Icone, barra e tempo de cada comida direto no Hud, 40 abaixo um do outro.
        for (int i = 0; i < 3; i++)
            foreach (var c in new Component[] { hud.m_foodIcons[i], hud.m_foodBars[i], hud.m_foodTime[i] })
            {
                c.transform.parent = hud.transform;
                c.transform.localPosition = new Vector3(0f, -40 * i, 0f);
            }
        hud.UpdateFood(Jogador(6));
        Assert.Equal(6, hud.m_foodIcons.Length);
        // With no shared row, new pieces go loose on the Hud and keep stepping 40 apart, so slot 5
        // sits at -40 × 5 = -200.
        Assert.Equal(-200f, hud.m_foodBars[5].rectTransform.localPosition.y);
        Assert.Equal("seistempo_5", hud.m_foodTime[5].name);
        Assert.Equal("c5", hud.m_foodTime[5].text);
    }

    [Fact]
    public void CopiaSemPedacoParaAteOutroHud()
    {
        Carrega();
        var hud = new GameObject("Hud").AddComponent<Hud>();
        // Na copia, o caminho do tempo acha o icone, que nao tem texto.
        hud.m_foodTime[2].name = "icon";
        var p = Jogador(6);
        hud.UpdateFood(p);
        // Growth stops at three slots and leaves no seiscomida_3 row behind.
        Assert.Equal(3, hud.m_foodTime.Length);
        Assert.Null(hud.transform.Find("seiscomida_3"));

        // Restoring the name doesn't let this Hud grow, but a new Hud grows to 6, so the failure
        // is expected to be remembered per Hud.
        hud.m_foodTime[2].name = "time";
        hud.UpdateFood(p);
        Assert.Equal(3, hud.m_foodTime.Length);

        var outro = new GameObject("Hud").AddComponent<Hud>();
        outro.UpdateFood(p);
        Assert.Equal(6, outro.m_foodTime.Length);
    }

    [Fact]
    public void TrocaTresMoveRotulosEBlocos()
    {
        // An ldc.i4.3 with a label and an exception block is expected to become a call to
        // Plugin.Limite that keeps both, so branches and try blocks aimed at it still land; the
        // ldc.i4.s 3 form passes through as the same object.
        var tres = new CodeInstruction(OpCodes.Ldc_I4_3);
        tres.labels.Add(default(Label));
        var bloco = new ExceptionBlock(ExceptionBlockType.BeginExceptionBlock);
        tres.blocks.Add(bloco);
        var curto = new CodeInstruction(OpCodes.Ldc_I4_S, (sbyte)3);

        var saida = TrocaTres.Troca(new[] { tres, curto }).ToList();
        Assert.Equal(OpCodes.Call, saida[0].opcode);
        Assert.Equal(AccessTools.Method(typeof(Plugin), "Limite"), saida[0].operand);
        Assert.Equal(new[] { default(Label) }, saida[0].labels);
        Assert.Equal(new[] { bloco }, saida[0].blocks);
        Assert.Same(curto, saida[1]);
    }
}
