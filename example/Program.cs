using System;
using UnityEngine;

// Faz o papel do BepInEx e do jogo: carrega o plug-in, come as comidas dadas e mostra o Hud.
new GameObject("BepInEx").AddComponent<SeisComidas.Plugin>();
var jogador = new GameObject("Player").AddComponent<Player>();
var hud = new GameObject("Hud").AddComponent<Hud>();

foreach (var comida in args)
{
    bool comeu = jogador.CanEat(comida) && jogador.EatFood(comida);
    Console.WriteLine(comida + (comeu ? ": comida" : ": recusada"));
}

hud.UpdateFood(jogador);
foreach (var tempo in hud.m_foodTime)
{
    var raiz = tempo.transform.parent;
    Console.WriteLine(raiz.name + " y=" + raiz.localPosition.y + " " + tempo.text);
}
