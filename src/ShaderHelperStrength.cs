/*
 * Every frame, writes the diffuse and rim strengths into materials of three shaders, including a
 * bumped specular one.
 */
using UnityEngine;

public class ShaderHelperStrength : ShaderHelper 
{
    public float diffuseStrenght = 1.5f;
    public float rimStrenght = 4;

    protected override string[] shaderNames {get {return new[] {"CKZ2/Shop Screen Weapon","CKZ2/Shop Screen Consumable","CKZ2/Bumped Specular with LightProbes - CG - ver2"};}}

    public int activeMaterials {  get { return _materials != null ? _materials.Count : 0; } }

    void LateUpdate()
	{
		foreach (Material mat in _materials)
		{
            mat.SetFloat("_DiffuseStrenght", diffuseStrenght);
            mat.SetFloat("_RimStrenght", rimStrenght);
            // Two fields drive four properties: probe strength follows diffuseStrenght, and rim
            // power follows rimStrenght.
            mat.SetFloat("_ProbeStrength", diffuseStrenght);
            mat.SetFloat("_RimPower", rimStrenght);
        }
	}
}
