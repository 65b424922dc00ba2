/*
 * Drives the game's post-processing. Awake loads the default configuration prefab and enables the
 * manager only when the quality setting allows post effects; while the manager is disabled, no
 * public method changes any effect. The play methods start the level-start, aberration and noise
 * animations, and noise can start at most once every three seconds. The health and overload
 * methods blend the live colour correction settings from the normal set toward an alternative set,
 * and the overloaded state takes priority.
 */
using UnityEngine;

public class GamePostEffects : MonoBehaviour 
{
    private PostProcessManager _postProcessManager;
    private const float minDelayBetweenNoise = 3.0f;

    public UIAnimation levelStartAnimation;
    public UIAnimationPostEffectAberration aberrationAnimation;
    public UIAnimationPostEffectDigitalNoise noiseAnimation;

    public ColorCorrectionPostEffectSettings colorCorrectionNormal;
    public ColorCorrectionPostEffectSettings colorCorrectionLowHealth;
    public ColorCorrectionPostEffectSettings colorCorrectionOverloaded;

    private CountdownTimer _noiseDelay = new CountdownTimer();
    /// <summary>
    /// The value -1 marks that no factor has been applied yet, so the first call with any other
    /// value goes through.
    /// </summary>
    private float _cachedLowHealthFactor = -1.0f;
    private float _cachedOverloadedFactor = -1.0f;

    private void Awake()
    {
        GameObject objPrefab = Instantiate(Resources.Load("PostEffectDefault")) as GameObject;
        var configurationScript = objPrefab.GetComponent<PostProcessConfiguration>();

        _postProcessManager = GetComponent<PostProcessManager>();

        _postProcessManager.defaultConfiguration = configurationScript;
        _postProcessManager.enabled = Singleton.quality.PostEffects;
    }

    public UIAnimation PlayLevelStart()
    {
        if (_postProcessManager.enabled && levelStartAnimation != null)
        {
            return levelStartAnimation.Play();
        }
        return null;
    }

    public void PlayAberration(float duration)
    {
        if (_postProcessManager.enabled && aberrationAnimation != null)
        {
            aberrationAnimation.duration = duration;
            aberrationAnimation.Play();
        }
    }

    public void PlayNoise(float duration)
    {
        // The countdown blocks new noise until three seconds after the last one started. Calls
        // made inside that window are dropped, not queued.
        if (_postProcessManager.enabled && noiseAnimation != null && _noiseDelay.IsRunning() == false)
        {
            noiseAnimation.duration = duration;
            noiseAnimation.Play();
            _noiseDelay.Run(minDelayBetweenNoise);
        }
    }

    public void SetLowHealthColorCorrectionFactor(float factor)
    {
        // While an overload factor above zero is active, low-health changes are ignored.
        if (Mathf.Abs(_cachedLowHealthFactor - factor) < float.Epsilon || _cachedOverloadedFactor > 0.0f)
        {
            return; // same effect
        }

        _cachedLowHealthFactor = factor;
        SetColorCorrectionFactor(colorCorrectionLowHealth, factor);
    }

    public void SetOverloadedColorCorrectionFactor(float factor)
    {
        if (Mathf.Abs(_cachedOverloadedFactor - factor) < float.Epsilon)
        {
            return; // same effect
        }

        // reset low health correction
        SetLowHealthColorCorrectionFactor(0.0f);

        // The low-health reset above runs before the cached overload factor changes, so it is
        // skipped when an overload was already active. Trace from the start: an overload of 0.5
        // first resets low health to 0 (a blend at 0), then blends toward the overloaded settings
        // at 0.5. A later low-health call with 0.3 is then ignored.
        _cachedOverloadedFactor = factor;
        SetColorCorrectionFactor(colorCorrectionOverloaded, factor);
    }

    private void SetColorCorrectionFactor(ColorCorrectionPostEffectSettings alternativeColorCorrection, float factor)
    {
        if (_postProcessManager.enabled)
        {
            var configSettings = _postProcessManager.CurrentConfiguration.GetSettings(typeof(ColorCorrectionPostEffect));
            if (configSettings != null && colorCorrectionNormal != null && alternativeColorCorrection != null)
            {
                configSettings.Blend(colorCorrectionNormal, alternativeColorCorrection, factor);
            }
        }
    }
}
