using System.Collections.Generic;
using UnityEngine;

// The game's looks that go beyond one object: outlines drawn over objects, materials added to or changed on
// renderers, the screen's colour correction (the scan mode's), the laser sights, and the shader and texture of a
// dying character's dissolving.
public class Visual : MonoBehaviour
{
	// a laser sight: a line from the barrel to what is aimed at
	public class Laser
	{
		public LineRenderer renderer;
		public Transform barrel;
		public Color color;
		public bool stopAtObstacles;
	}

	private const float LaserWidth = 0.01f;
	private const float ColorCorrectionFadeDuration = 0.5f;

	public Shader characterDissolveShader;
	public Texture noiseTexture;

	// the outline materials, by colour and by whether they are drawn through other objects
	private readonly Dictionary<KeyValuePair<Color, bool>, Material> _outlines = new Dictionary<KeyValuePair<Color, bool>, Material>();

	private float _colorCorrectionFactor;
	private bool _colorCorrectionFading;

	private void Awake()
	{
		characterDissolveShader = Shader.Find("CKZ2/Character Dissolve");
		noiseTexture = Resources.Load("Textures/Noise", typeof(Texture2D)) as Texture;
	}

	private void Update()
	{
		if (!_colorCorrectionFading)
			return;

		SetColorCorrectionFactor(Mathf.MoveTowards(_colorCorrectionFactor, 0f, Time.unscaledDeltaTime / ColorCorrectionFadeDuration));
		if (_colorCorrectionFactor <= 0f)
		{
			_colorCorrectionFading = false;
			Shader.DisableKeyword("COLOR_CORRECTION_ON");
		}
	}

	#region Materials

	// adds a material drawn after the renderer's own
	public void AddMaterial(Renderer renderer, Material material)
	{
		var materials = new List<Material>(renderer.sharedMaterials);
		materials.Add(material);
		renderer.sharedMaterials = materials.ToArray();
	}

	public void RemoveMaterial(Renderer renderer, Material material)
	{
		var materials = new List<Material>(renderer.sharedMaterials);
		materials.RemoveAll(m => m == material);
		renderer.sharedMaterials = materials.ToArray();
	}

	// puts the material (a resource) on the renderers of type T under root that are on the layers of the mask
	public void ChangeMaterials<T>(GameObject root, int layerMask, string materialName) where T : Renderer
	{
		var material = Resources.Load(materialName, typeof(Material)) as Material;
		foreach (var renderer in root.GetComponentsInChildren<T>(true))
		{
			if ((1 << renderer.gameObject.layer & layerMask) == 0)
				continue;
			var materials = renderer.sharedMaterials;
			if (materials.Length == 0)
				materials = new Material[1];
			for (int i = 0; i < materials.Length; i++)
				materials[i] = material;
			renderer.sharedMaterials = materials;
		}
	}

	#endregion

	#region Outlines

	// outlines the object's meshes in the colour; zAlways draws the outline through whatever stands in front
	public void ShowOutline(GameObject target, Color color, bool zAlways)
	{
		var key = new KeyValuePair<Color, bool>(color, zAlways);
		Material outline;
		if (!_outlines.TryGetValue(key, out outline))
		{
			outline = new Material(Shader.Find(zAlways ? "CKZ2/Outline ZAlways" : "CKZ2/Outline"));
			outline.SetColor("_OutlineColor", color);
			_outlines[key] = outline;
		}

		foreach (var renderer in OutlinedRenderers(target))
		{
			if (System.Array.IndexOf(renderer.sharedMaterials, outline) < 0)
				AddMaterial(renderer, outline);
		}
	}

	// takes the outlines off the object
	public void HideOverlays(GameObject target)
	{
		foreach (var renderer in OutlinedRenderers(target))
		{
			foreach (var outline in _outlines.Values)
				RemoveMaterial(renderer, outline);
		}
	}

	private static IEnumerable<Renderer> OutlinedRenderers(GameObject target)
	{
		foreach (var renderer in target.GetComponentsInChildren<Renderer>(true))
		{
			if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
				yield return renderer;
		}
	}

	#endregion

	#region Colour correction

	// colours the screen through the colour ramp (a texture resource)
	public void EnableColorCorrection(string rampName)
	{
		Shader.SetGlobalTexture("_ColorCorrectionRamp", Resources.Load(rampName, typeof(Texture2D)) as Texture);
		Shader.EnableKeyword("COLOR_CORRECTION_ON");
		_colorCorrectionFading = false;
		SetColorCorrectionFactor(1f);
	}

	// smooth fades the colour correction out, else it stops at once
	public void DisableColorCorrection(bool smooth)
	{
		if (smooth && _colorCorrectionFactor > 0f)
		{
			_colorCorrectionFading = true;
			return;
		}
		_colorCorrectionFading = false;
		SetColorCorrectionFactor(0f);
		Shader.DisableKeyword("COLOR_CORRECTION_ON");
	}

	// how far from the camera the colour correction reaches
	public void SetColorCorrectionDistance(float distance)
	{
		Shader.SetGlobalFloat("_ColorCorrectionDistance", distance);
	}

	// the phase of the colour correction's animation
	public void SetColorCorrectionAnimation(float phase)
	{
		Shader.SetGlobalFloat("_ColorCorrectionAnimation", phase);
	}

	private void SetColorCorrectionFactor(float factor)
	{
		_colorCorrectionFactor = factor;
		Shader.SetGlobalFloat("_ColorCorrectionFactor", factor);
	}

	#endregion

	#region Lasers

	public static Laser CreateLaser(GameObject owner)
	{
		return CreateLaser(owner, Color.red, true);
	}

	// a laser sight under the owner, hidden until UpdateLaser shows it; stopAtObstacles ends the beam at the first
	// obstacle between the barrel and the target
	public static Laser CreateLaser(GameObject owner, Color color, bool stopAtObstacles)
	{
		var go = new GameObject("Laser");
		go.transform.parent = owner.transform;
		var line = go.AddComponent<LineRenderer>();
		line.useWorldSpace = true;
		line.SetVertexCount(2);
		line.SetWidth(LaserWidth, LaserWidth);
		line.sharedMaterial = Resources.Load("Laser", typeof(Material)) as Material;
		line.enabled = false;
		return new Laser { renderer = line, color = color, stopAtObstacles = stopAtObstacles };
	}

	// shows the beam from the barrel to the target while active, as bright as intensity (0..1)
	public static void UpdateLaser(Laser laser, bool active, float intensity, Vector3 target)
	{
		if (!active || laser.barrel == null)
		{
			laser.renderer.enabled = false;
			return;
		}

		Vector3 from = laser.barrel.position;
		Vector3 to = target;
		if (laser.stopAtObstacles)
		{
			Vector3 dir = to - from;
			RaycastHit hit;
			if (Physics.Raycast(from, dir.normalized, out hit, dir.magnitude, Const.MaskObstacles))
				to = hit.point;
		}

		var color = laser.color;
		color.a *= Mathf.Clamp01(intensity);
		laser.renderer.enabled = true;
		laser.renderer.SetPosition(0, from);
		laser.renderer.SetPosition(1, to);
		laser.renderer.SetColors(color, color);
	}

	public static void DestroyLaser(Laser laser)
	{
		if (laser.renderer != null)
			Object.Destroy(laser.renderer.gameObject);
		laser.renderer = null;
	}

	#endregion
}
