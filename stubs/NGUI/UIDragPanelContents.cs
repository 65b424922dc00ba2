// Stand-in for NGUI's UIDragPanelContents: marks an object whose drags would scroll the draggable panel above it.
// The host sends taps, not drags, so it has nothing to forward.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
}
