/*
 * Shows a star count by switching the child sprites, ordered left to right, between full and empty
 * sprite names and colors.
 */
using System;
using UnityEngine;

public class MissionStarsBar : MonoBehaviour
{
    UISprite[] _stars;
    public Color colorEmpty;
    public Color colorFull;

    void Awake()
    {
        _stars = gameObject.GetComponentsInChildren<UISprite>();
        Array.Sort(_stars, (b1, b2) => b1.transform.localPosition.x.CompareTo(b2.transform.localPosition.x));
    }

    public void SetStars(int count)
    {
        for (int i=0; i<_stars.Length; i++)
        {
            // The first count stars are full; a count ≤ 0 empties all stars, and a count above the
            // star total fills all.
            ToggleStar(_stars[i], i < count);
        }
    }

    void ToggleStar(UISprite star, bool on)
    {
        star.spriteName = on ? "MissionStarFull" : "MissionStarEmpty";
        star.color = on ? colorFull : colorEmpty;
    }
}
