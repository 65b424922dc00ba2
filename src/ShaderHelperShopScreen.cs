/*
 * Every LateUpdate, writes the direction, color and intensity of two scene lights into the
 * matching materials, along with the inspector lighting strengths, so the shaders follow the
 * lights as they move. SetTime and SetColor write their properties only when they are called.
 */
using UnityEngine;

public class ShaderHelperShopScreen : ShaderHelper
{
	/// <summary>
	/// Both lights must be assigned, because LateUpdate reads them every frame.
	/// </summary>
	public Light light01;
	public Light light02;
    public float diffuseStrenght = 1.5f;
    public float rimStrenght = 4;
    public float rimPower = 10;
    public float specularStrenght = 2;
    public float specularPower = 30;
    public float environmentStrenght = 2;

    protected override string[] shaderNames {get {return new string[] {"CKZ2/Shop Screen Weapon","CKZ2/Shop Screen Consumable"};}}

	void LateUpdate()
	{
	    // The light values are read once per frame, before the loop, and the same values go to
	    // every material.
	    var dir1 = light01.transform.forward;
	    var color1 = light01.light.color;
	    var inten1 = light01.intensity;
				
        var dir2 = light02.transform.forward;
        var color2 = light02.light.color;
        var inten2 = light02.intensity;

        foreach (Material mat in _materials)
		{
            mat.SetFloat("_DiffuseStrenght", diffuseStrenght);
            mat.SetFloat("_RimStrenght", rimStrenght);
            mat.SetFloat("_RimPower", rimPower);
            mat.SetFloat("_SpecularStrenght", specularStrenght);
            mat.SetFloat("_SpecularPower", specularPower);
            mat.SetFloat("_EnvStrenght", environmentStrenght);

            // The forward vector goes into xyz with w set to 0, the usual encoding for a direction
            // rather than a point.
            mat.SetVector("_LightDir1", new Vector4(dir1.x, dir1.y, dir1.z, 0.0f));
            mat.SetColor("_LightColor1", color1);
            mat.SetFloat("_LightIntensity1", inten1);

            mat.SetVector("_LightDir2", new Vector4(dir2.x, dir2.y, dir2.z, 0.0f));
            mat.SetColor("_LightColor2", color2);
            mat.SetFloat("_LightIntensity2", inten2);
		}
	}

    public void SetTime(float time0, float time1)
	{
		foreach (Material mat in _materials)
		{
			mat.SetFloat("_Time0", time0);
			mat.SetFloat("_Time1", time1);
		}
	}

    public void SetColor(Color c)
    {
        _materials.ForEach( m => m.SetColor("_Color", c) );
    }
}
