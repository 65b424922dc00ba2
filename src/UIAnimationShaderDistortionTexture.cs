/*
 * Drives the texture distortion shader. After the base class swaps in materials, OnPlay binds the
 * distortion texture and switches the distortion keywords on each material. Each update scales
 * distortionFactor by its per-axis curves and shifts the texture along the normalized move
 * direction by the shift curve times textureShiftFactor. It then pushes these values, plus
 * projection and rotation, to every material. OnStop toggles the keywords back before the base
 * class reverts the swaps.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Distortion Shader")]
public class UIAnimationShaderDistortionTexture : UIAnimationShader
{
	public Texture distortionTexture;
	public float textureRotation;
	public float textureShiftFactor;

	[Compact]
	public Vector2 textureMoveDirection;
	[Compact]
	public Vector2 textureProjection = Vector2.one;
	[Compact]
	public Vector2 distortionFactor = Vector2.one;
	public AnimationCurve distortionFactorXCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	public AnimationCurve distortionFactorYCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	public AnimationCurve textureShiftCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	private Vector4 _distortion = Vector4.zero;

	protected override string GetShaderName()
	{
		return "RBC/UI/UI-Colored-DistortionTexture";
	}

	protected override void OnPlay()
	{
		base.OnPlay();

		foreach (Material m in materials)
		{
			m.SetTexture("_DistortionTex", distortionTexture);

			// Called with ON first here and OFF first in OnStop.
			Util.ToggleKeyword(m, "DISTORTION_ON", "DISTORTION_OFF");
		}
	}

	protected override void OnUpdate(float factor)
	{
		_distortion.x = distortionFactorXCurve.Evaluate(factor) * distortionFactor.x;
		_distortion.y = distortionFactorYCurve.Evaluate(factor) * distortionFactor.y;
		// With direction (1, 0), the default linear shift curve at factor 0.5 and a shift factor
		// of 4, this gives (2, 0).
		Vector2 textureShift = textureMoveDirection.normalized * textureShiftCurve.Evaluate(factor) * textureShiftFactor;

		foreach (Material m in materials)
		{
			m.SetVector("_DistortionFactor", _distortion);
			m.SetVector("_TextureShift", textureShift);
			m.SetVector("_TextureProjection", textureProjection);
			m.SetFloat("_TextureRotation", textureRotation);
		}

		base.OnUpdate(factor);
	}

	protected override void  OnStop()
	{
		// This must run before base.OnStop, which sets materials to null.
		foreach (Material m in materials)
		{
			Util.ToggleKeyword(m, "DISTORTION_OFF", "DISTORTION_ON");
		}

		base.OnStop();
	}
}
