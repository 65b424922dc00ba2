/*
 * Animates one post-processing effect's settings and restores them afterwards. Awake takes the
 * PostProcessManager on the same object. OnPlay fetches the current settings for the subclass's
 * effect type, clones them onto a component on a new backup GameObject and enables the effect.
 * Subclasses then write values into the live settings on each update, and OnStop clones the backup
 * back and destroys it, so it needs a preceding OnPlay.
 */
using System;
using UnityEngine;

public abstract class UIAnimationPostEffect : UIAnimation
{
	private PostEffectSettings _settingCurrent;
	private PostEffectSettings _settingBackup;
	private GameObject _backup;

	public PostProcessManager manager { get; set; }

	/// <summary>
	/// Returns null when the live settings are not a T, which makes the subclass updates return
	/// early.
	/// </summary>
	protected T GetSetting<T>() where T : PostEffectSettings
	{
		return _settingCurrent as T;
	}

	private void Awake()
	{
		manager = GetComponent<PostProcessManager>();
	}

	protected override void OnPlay()
	{
		// A null manager, or null settings returned here, throws a NullReferenceException on the
		// following lines.
		_settingCurrent = manager.CurrentConfiguration.GetSettings(GetEffectType());

		_backup = new GameObject("_PostEffectBackup");
		// The backup component gets the same runtime type as the live settings, so both sides of
		// Clone match.
		_settingBackup = _backup.AddComponent(_settingCurrent.GetType()) as PostEffectSettings;
		_settingCurrent.Clone(_settingBackup);

		_settingCurrent.enabled = true;
	}

	protected override void OnStop()
	{
		// Reverses the copy made in OnPlay, then removes the temporary object.
		_settingBackup.Clone(_settingCurrent);
		Destroy(_backup);
	}

	protected abstract Type GetEffectType();
}

public class UIAnimationPostEffectAberration : UIAnimationPostEffect
{
	public AnimationCurve aberration;

	protected override Type GetEffectType()
	{
		return typeof(ChromaticAberrationPostEffect);
	}

	private new ChromaticAberrationPostEffectSettings setting
	{
		get { return GetSetting<ChromaticAberrationPostEffectSettings>(); }
	}

	protected override void OnUpdate(float factor)
	{
		var mySetting = setting;
		if (mySetting == null) return;
		// The curve is sampled at the animation factor, so its keys shape the aberration over the
		// run.
		mySetting.aberration = aberration.Evaluate(factor);
	}
}

public class UIAnimationPostEffectBloom : UIAnimationPostEffect
{
	public bool animateBlackThreshold;
	public AnimationCurve blackThreshold;
	public bool animateBlurSpread;
	public AnimationCurve blurSpread;
	public bool animateIntensity;
	public AnimationCurve intensity;
	public bool animateSaturationW;
	public AnimationCurve saturationW;

	protected override Type GetEffectType()
	{
		return typeof(BloomPostEffect);
	}

	private new BloomPostEffectSettings setting
	{
		get { return GetSetting<BloomPostEffectSettings>(); }
	}

	protected override void OnUpdate(float factor)
	{
		var mySetting = setting;
		if (mySetting == null) return;
		// Each flag lets a property keep its configured value instead of following its curve.
		if (animateBlackThreshold) mySetting.blackThreshold = blackThreshold.Evaluate(factor);
		if (animateBlurSpread) mySetting.blurSpread = blurSpread.Evaluate(factor);
		if (animateIntensity) mySetting.intensity = intensity.Evaluate(factor);
		if (animateSaturationW) mySetting.saturation.w = saturationW.Evaluate(factor);
	}
}

public class UIAnimationPostEffectDigitalNoise : UIAnimationPostEffect
{
	[Compact]
	public Vector2 randomUVMoveSpeed = Vector2.one;
	[Compact]
	public Vector2 noiseUVMoveSpeed = Vector2.one;
	public float randomUVScale = 1f;
	public float noiseUVScale = 1f;
	private Vector4 _rand;

	protected override Type GetEffectType()
	{
		return typeof(DigitalNoisePostEffect);
	}

	private new DigitalNoisePostEffectSettings setting
	{
		get { return GetSetting<DigitalNoisePostEffectSettings>(); }
	}

	/// <summary>
	/// Random integers from -1000 to 999 (the int overload excludes the upper bound) give each play
	/// a different noise start. They are set before the base OnPlay runs.
	/// </summary>
	protected override void OnPlay()
	{
		_rand.x = UnityEngine.Random.Range(-1000, 1000);
		_rand.y = UnityEngine.Random.Range(-1000, 1000);
		_rand.z = UnityEngine.Random.Range(-1000, 1000);
		_rand.w = UnityEngine.Random.Range(-1000, 1000);

		base.OnPlay();
	}

	protected override void OnUpdate(float factor)
	{
		var a = setting;
		if (a == null) return;
		// xy scroll with factor from the random offsets, and zw hold the reciprocal scale, so a
		// scale of 2 gives 0.5 and a scale of 0 gives infinity.
		a.randomUVProjection = new Vector4(
			randomUVMoveSpeed.x * factor + _rand.x,
			randomUVMoveSpeed.y * factor + _rand.y,
			1f / randomUVScale,
			1f / randomUVScale);
		a.noiseUVProjection = new Vector4(
			noiseUVMoveSpeed.x * factor + _rand.z,
			noiseUVMoveSpeed.y * factor + _rand.w,
			1f / noiseUVScale,
			1f / noiseUVScale);
	}
}

public class UIAnimationPostEffectVR : UIAnimationPostEffect
{
	public AnimationCurve threshold;
	public bool animateBorderThickness;
	public AnimationCurve borderThickness;

	protected override Type GetEffectType()
	{
		return typeof(VRPostEffect);
	}

	private new VRPostEffectSettings setting
	{
		get { return GetSetting<VRPostEffectSettings>(); }
	}

	protected override void OnUpdate(float factor)
	{
		var mySetting = setting;
		if (mySetting == null) return;
		// Threshold always follows its curve; border thickness follows its curve only when its
		// flag is set.
		mySetting.threshold = threshold.Evaluate(factor);
		if (animateBorderThickness) mySetting.borderThickness = borderThickness.Evaluate(factor);
	}
}
