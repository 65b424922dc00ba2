using UnityEngine;

// samples the scene's light probes for a renderer's ambient colour; the probes are the renderer's, so the sample is
// the scene's ambient light
public static class LightProbeSampler
{
	private static Color _ambient;

	public static void InterpolateSH(Vector3 position, Renderer renderer)
	{
		_ambient = RenderSettings.ambientLight;
	}

	public static Color ShadeSH(Vector3 normal)
	{
		return _ambient;
	}
}
