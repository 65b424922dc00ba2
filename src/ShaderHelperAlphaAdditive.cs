/*
 * Every LateUpdate, sets the glow and alpha intensity of each matching material, and can scale
 * them separately for each material by its position in the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderHelperAlphaAdditive : ShaderHelper 
{
    public float glowIntensity;
    public float alphaIntensity;
    public bool isDifferentGlow;
    public List<float> glowCoefficient;

	protected override string[] shaderNames {get {return new string[] {"CKZ2/Alpha Additive"};}}

	void LateUpdate()
	{
		foreach (Material mat in _materials)
		{
		    // The coefficient at the material's list index applies only when isDifferentGlow is
		    // set and the list is long enough; otherwise it is 1. For example, glow 2 with
		    // coefficient 0.5 gives 1.
		    var coef = isDifferentGlow && glowCoefficient != null && _materials.IndexOf(mat) < glowCoefficient.Count ? glowCoefficient[_materials.IndexOf(mat)] : 1;
		    mat.SetFloat("_GlowIntensity", glowIntensity * coef);
			mat.SetFloat("_AlphaIntensity", alphaIntensity * coef);
		}
	}
}
