/*
 * Replaces the UITexture's material with a copy of setMaterial on play. It moves the _Threshold
 * float linearly from thresholdFrom to thresholdTo, 0 to 100 by default, as the factor goes from 0
 * to 1, and restores the original material on stop.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/BT Fill")]
public class UIAnimationShaderBTFill : UIAnimation
{
	public Material setMaterial;
	public float thresholdFrom;
	public float thresholdTo = 100f;

	private UITexture _texture;
	private Material _prevMaterial;

	protected override void OnPlay()
	{
		_texture = GetComponent<UITexture>();
		_prevMaterial = _texture.material;
		_texture.material = new Material(setMaterial);
	}
	protected override void OnUpdate(float factor)
	{
		_texture.material.SetFloat("_Threshold", Mathf.Lerp(thresholdFrom, thresholdTo, factor));
	}
	protected override void  OnStop()
	{
		_texture.material = _prevMaterial;
	}
}
