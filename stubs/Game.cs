// Stand-in for the game's Player and Hud: the foods a player eats, at most 3 different ones at once,
// and the HUD's three food slots that show them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public List<string> m_foods = new List<string>();

    // Not inlined, so a caller compiled before the plug-in patches still runs the patched method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanEat(string food) => !m_foods.Contains(food) && m_foods.Count < 3;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(string food)
    {
        if (m_foods.Contains(food) || m_foods.Count >= 3) return false;
        m_foods.Add(food);
        return true;
    }
}

public class Hud : MonoBehaviour
{
    public Image[] m_foodIcons;
    public Image[] m_foodBars;
    public TMP_Text[] m_foodTime;

    // Roots food0, food1 and food2, 36 units apart downward, each with an icon, a bar and a time.
    void Awake()
    {
        m_foodIcons = new Image[3];
        m_foodBars = new Image[3];
        m_foodTime = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            var root = new GameObject("food" + i);
            root.transform.parent = transform;
            root.transform.localPosition = new Vector3(0f, -36 * i, 0f);
            m_foodIcons[i] = Piece<Image>(root, "icon");
            m_foodBars[i] = Piece<Image>(root, "bar");
            m_foodTime[i] = Piece<TMP_Text>(root, "time");
        }
    }

    static T Piece<T>(GameObject root, string name) where T : Component, new()
    {
        var piece = new GameObject(name);
        piece.transform.parent = root.transform;
        return piece.AddComponent<T>();
    }

    public void UpdateFood(Player player)
    {
        for (int i = 0; i < m_foodTime.Length; i++)
            m_foodTime[i].text = i < player.m_foods.Count ? player.m_foods[i] : "";
    }
}
