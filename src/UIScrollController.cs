/*
 * Holds inspector references for a scrollable panel, with no behaviour of its own.
 */
using UnityEngine;

public class UIScrollController : MonoBehaviour 
{
	public UIPanel panel;
	public UIDraggablePanel draggablePanel;
	public BoxCollider inputCollider;
	public Transform items;
	
}
