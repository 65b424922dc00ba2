// Stand-in for NGUI's UIAtlas: the list of its sprites (by name) and the material sprites draw with.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    [Serializable]
    public class Sprite
    {
        public string name = "";
    }

    public List<Sprite> spriteList = new List<Sprite>();
    public Material spriteMaterial;
}
