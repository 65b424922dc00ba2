/*
 * Same distortion animation, but it uses the text variant of the distortion shader.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Distortion Shader (Label)")]
public class UIAnimationShaderDistortionTextureLabel : UIAnimationShaderDistortionTexture
{
	protected override string GetShaderName()
	{	
		return "RBC/UI/UI-Colored-Text-DistortionTexture";
	}
}
