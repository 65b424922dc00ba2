/*
 * Multiplies the aberration vector by the factor and sends it as _AberrationDirection to all
 * materials collected by the base class. For example, (3, 0) at factor 1 sends (3, 0, 0, 0).
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/ChromaticAberration Shader")]
public class UIAnimationShaderChromaticAberration : UIAnimationShader
{
	[Compact]
	public Vector2 aberration;

	private Vector4 _aberration = Vector4.zero;

	protected override string GetShaderName()
	{
		return "RBC/UI/UI-Colored-ChromaticAberration";
	}

	protected override void OnUpdate(float factor)
	{
		_aberration.x = aberration.x * factor;
		_aberration.y = aberration.y * factor;

		foreach (Material m in materials)
		{
			m.SetVector("_AberrationDirection", _aberration);
		}

		base.OnUpdate(factor);
	}
}
