// Stand-in for NGUI's UIFont: a font prefab; labels take their material from it. No glyphs are kept.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    public Material material;
}
