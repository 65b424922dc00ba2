/*
 * Tweens the _Tint vector of an assigned material between two colors; OnPlay and OnStop only call
 * the base versions.
 */
using UnityEngine;

public class UIAnimationMapTint : UIAnimation
{
	public Material material;
	public Color tintFrom;
	public Color tintTo;
    Vector4 _distortion = Vector4.zero;

	protected override void OnPlay()
	{
		base.OnPlay();
	}

	protected override void OnUpdate(float factor)
	{
        if (material != null)
        {
            // Color.Lerp clamps factor to 0..1, and the color is passed as a Vector4 of r, g, b
            // and a.
            material.SetVector("_Tint", Color.Lerp(tintFrom, tintTo, factor));
        }
	}

    protected override void OnStop()
    {
        base.OnStop();
    }
}
