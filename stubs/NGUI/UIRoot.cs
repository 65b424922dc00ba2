// Stand-in for NGUI's UIRoot: the top of the interface; the interface is laid out in screen pixels.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int activeHeight { get { return Screen.height; } }
}
