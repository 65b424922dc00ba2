using UnityEngine;

// Warms the shaders up after a level is loaded, so that the first frames of play do not stall preparing them:
// all the shaders, and the materials the loaded level's renderers use.
public static class ShaderWarmUp
{
	public static void DoTheJob(bool allShaders, bool sceneMaterials)
	{
		if (allShaders)
			Shader.WarmupAllShaders();

		if (!sceneMaterials)
			return;

		foreach (var renderer in Object.FindObjectsOfType<Renderer>())
		{
			foreach (var material in renderer.sharedMaterials)
			{
				if (material != null)
					material.SetPass(0);
			}
		}
	}
}
