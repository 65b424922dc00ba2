/*
 * Tweens the _Tiling vector of an assigned material between two values; OnPlay and OnStop only
 * call the base versions.
 */
using UnityEngine;

public class UIAnimationMapBuildings : UIAnimation
{
	public Material material;
	[Compact]
	public Vector2 tilingFrom;
	[Compact]
	public Vector2 tilingTo;
    Vector4 _distortion = Vector4.zero;

	protected override void OnPlay()
	{
		base.OnPlay();
	}

	protected override void OnUpdate(float factor)
	{
        if (material != null)
        {
            // The Vector2 is widened to a Vector4 whose z and w are 0.
            material.SetVector("_Tiling", Vector2.Lerp(tilingFrom, tilingTo, factor));
        }
	}

    protected override void OnStop()
    {
        base.OnStop();
    }
}
