/*
 * Also runs in the editor, and every frame places each child evenly on a circle of the given
 * Radius in the local XY plane at depth Z, starting at shiftAngle degrees.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HelpToAlign : MonoBehaviour
{
    public enum AlignType
    {
        CIRCLE,
    }

    public float Radius = 30;
    public float shiftAngle = 0f;
    public float Z = 0;

    public AlignType Type = AlignType.CIRCLE;

    void Update()
    {
        if (Type == AlignType.CIRCLE)
        {
            // With four children, step is π/2, so the children sit 90 degrees apart. With no
            // children, the loop body never runs.
            float step = 2 * Mathf.PI / transform.childCount;
            float a = Mathf.Deg2Rad * shiftAngle;
            for (int i = 0; i < transform.GetChildCount(); ++i)
            {
                var child = transform.GetChild(i);
                child.localPosition = new Vector3 (Radius * Mathf.Cos(a), Radius * Mathf.Sin(a), Z);
                a += step;
            }
        }
    }

}
