using UnityEngine;

/// <summary>
/// Animates one blue and one red light pair, each made of a lens flare and a projector, using
/// curves evaluated at time since level load multiplied by intensityAnimationSpeed. Each flare's
/// brightness is scaled from its starting value. Each projector gets its own material copy carrying
/// intensity, direction and position. A pair whose intensity is 0.01 or lower is hidden until it
/// rises again. The whole object is destroyed when projected textures are disabled.
/// </summary>
public class FlashingLights : MonoBehaviour {

	public LensFlare blueFlare;
	public LensFlare redFlare;

	public Projector blueProjector;
	public Projector redProjector;

	public AnimationCurve blueLightIntensityCurve;
	public AnimationCurve redLightIntensityCurve;

	private float _initialBlueFlareBrightness;
	private float _initialRedFlareBrightness;

	public float intensityAnimationSpeed = 1.0f;

	void Awake()
	{
		// Copying the materials means SetFloat and SetVector change only this instance's
		// projectors, not the shared material assets.
		blueProjector.material = Instantiate(blueProjector.material) as Material;
		redProjector.material = Instantiate(redProjector.material) as Material;
	}

	// Use this for initialization
	void Start () {
		if (!Singleton.quality.ProjectedTexturesEnabled) {
			Destroy(gameObject);
			return;
		}
		
		// Base brightness is captured once. Later values are always this base multiplied by the
		// curve value.
		_initialBlueFlareBrightness = blueFlare.brightness;
		_initialRedFlareBrightness = redFlare.brightness;
	}

	void UpdateLightIntensity(LensFlare flare, Projector projector, float initialBrightness, float intensity) {
		flare.brightness = initialBrightness * intensity;
		projector.material.SetFloat("_LightIntensity", intensity);
		projector.material.SetVector("_LightDir", projector.transform.forward);
		projector.material.SetVector("_LightPos", projector.transform.position);

		// Objects are toggled only when their state differs from the requested one.
		if (intensity <= 0.01f) {
			if (flare.gameObject.activeSelf) {
				flare.gameObject.SetActive(false);
			}
			if (projector.gameObject.activeSelf) {
				projector.gameObject.SetActive(false);
			}
		} else {
			if (!flare.gameObject.activeSelf) {
				flare.gameObject.SetActive(true);
			}
			if (!projector.gameObject.activeSelf) {
				projector.gameObject.SetActive(true);
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// Both curves share the same clock, so the two colours stay in phase.
		UpdateLightIntensity(blueFlare, blueProjector, _initialBlueFlareBrightness, blueLightIntensityCurve.Evaluate(Time.timeSinceLevelLoad * intensityAnimationSpeed));
		UpdateLightIntensity(redFlare, redProjector, _initialRedFlareBrightness, redLightIntensityCurve.Evaluate(Time.timeSinceLevelLoad * intensityAnimationSpeed));
	}
}
