/*
 * Picks a Unity quality level from the Android quality tier when the component wakes, then derives
 * feature flags, cull distances and two shader LOD limits from the name of the active quality
 * level. Awake runs SetupQualitySettingsAndroid, which applies the level through
 * SetQualitySettingByName; that call recomputes the flags through UpdateQualitySetup. Other code
 * reads the flags through the public properties. The LOD limit actually applied depends on the
 * scene: UpdateShaderLOD chooses the game or home value, and it runs again after every level load.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class QualitySetter : MonoBehaviourExt {
	
	public bool PostEffects         { get; set; }
	public bool VREffect			{ get; set; }
	public bool EyeCandyOnScene     { get; set; }
	public bool DecalsOnScene       { get; set; }
	public bool HitEffectsOnScene   { get; set; }
	public bool ShellEffectsOnScene { get; set; }
	public bool ComplexShadows      { get; set; }
	public bool HitSoundsOnScene    { get; set; }
	public bool PrecacheSoundEffects{ get; set; }
	public bool MuzzleFireLightEnabled { get; set; }
	public bool MuzzleFireFlaresEnabled { get; set; }
	public bool ElectroShockLightEnabled { get; set; }
	public bool ProjectedTexturesEnabled { get; set; }

	public bool AdvancedUIAnimations { get; set; }
	public bool tempFlag1 = true;
	public bool ClearUICacheOnLoading { get; set; }
	public bool simplifiedHudUI { get; set; }
	public bool smokeInMainMenu { get; set; }

	public float DecalLayerCullDistance { get; private set; }
	
	public float EyeCandyLayerCullDistance { get; private set; }
	
	public static bool PlayHavenEnabled = true;
	public static bool BurstlyEnabled = true;
	public static bool TapjoyVideoEnabled = true;
	public static bool FacebookEnabled = true;

	public bool isTablet { get; private set; }
	public bool canSetMaxAntiAliasingOnMenu { get; private set; }

	public bool canCreateTutorialDarkEffect { get; private set; }

	private int _shaderLODGame = 600;
	private int _shaderLODHome = 600;
	
	private static Dictionary<string, int> qualityOrder;
	
	private void Awake()
	{
		LogTo("Other.Quality");
		Application.targetFrameRate = 1000;
		SetupQualitySettings();
		// This second call recomputes the same values, because SetQualitySettingByName has already
		// run UpdateQualitySetup for the chosen level.
		UpdateQualitySetup();

		// The handler is removed in OnDestroy, so a destroyed setter is not called on later loads.
		Singleton.loader.onLevelLoaded += OnLevelLoaded;
	}

	private void OnDestroy()
	{
		// Unsubscribing is skipped when the singleton no longer exists, so the loader is not
		// touched during teardown.
		if(Singleton.Exists())
		{
			Singleton.loader.onLevelLoaded -= OnLevelLoaded;
		}
	}

	private void OnLevelLoaded(string l)
	{
		UpdateShaderLOD();
	}

	private void UpdateShaderLOD()
	{
		// For example, AndroidMedium gives 400 in game scenes and 600 in every other scene.
		Shader.globalMaximumLOD = Loader.IsGameScene() ? _shaderLODGame : _shaderLODHome;
	}

	#region SetupQualitySettings
	private void SetupQualitySettings()
	{
		SetupQualitySettingsAndroid();
	}

	private bool ContainsQuality(params string[] list)
	{
		// The comparison uses the exact, case-sensitive name of the current level, so a name that
		// is not listed matches nothing.
		string cur = QualitySettings.names[QualitySettings.GetQualityLevel()];
		foreach (var i in list)
		{
			if (i == cur) 
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns true for every level not in the list. For example, EyeCandyOnScene is off on
	/// AndroidLow and on for AndroidMedium, AndroidHigh and any unlisted name.
	/// </summary>
	private bool OffForQualities(params string[] list)
	{
		return !ContainsQuality(list);
	}
	private bool OnForQualities(params string[] list)
	{
		return ContainsQuality(list);
	}
	public void UpdateQualitySetup()
	{
		// Post effects are on only for the listed levels, and VREffect follows PostEffects
		// exactly.
		PostEffects = OnForQualities("iPhone4S", "iPad2", "iPad3", "iPhone5", "AndroidHigh", "PC&Mac");
		VREffect = PostEffects;
		EyeCandyOnScene = OffForQualities("iPod4", "AndroidLow");
		DecalsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		HitEffectsOnScene = OffForQualities("iPod4", "AndroidLow");
		ShellEffectsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		ComplexShadows = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		HitSoundsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		AdvancedUIAnimations = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		PrecacheSoundEffects = OffForQualities("iPod4");
		// AndroidMedium is also in this list, so among the Android tiers only AndroidHigh gets
		// this light.
		ElectroShockLightEnabled = OffForQualities("iPod4", "iPhone4", "AndroidLow", "iPad2", "iPhone4S", "AndroidMedium");
		MuzzleFireLightEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		MuzzleFireFlaresEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		ProjectedTexturesEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		ClearUICacheOnLoading = false;
		// This flag is inverted compared with the others: it is on only for the listed low levels.
		simplifiedHudUI = OnForQualities("iPod4", "iPhone4", "AndroidLow");
		smokeInMainMenu = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		// These values are the same for every quality level.
		TimeControl.PhysicsFixedTimestep = 0.025f;
		DecalLayerCullDistance = 30f;
		EyeCandyLayerCullDistance = 30f;
		canCreateTutorialDarkEffect = true;

		// The switch reads the same level name again. Any name not matched falls to the default,
		// which uses 600 for both scenes.
		switch (QualitySettings.names[QualitySettings.GetQualityLevel()])
		{
		case "iPod4":
		case "iPad":
			_shaderLODGame = 200;
			_shaderLODHome = 200;
			break;
		case "iPhone4":
		case "AndroidLow":
			_shaderLODGame = 200;
			_shaderLODHome = 200;
			// Only this group turns off the tutorial dark effect; the other groups keep the true
			// set above.
			canCreateTutorialDarkEffect = false;
			break;
		case "iPad2":
		case "iPhone4S":
		case "AndroidMedium":
			_shaderLODGame = 400;
			_shaderLODHome = 600;
			break;

		case "iPad3":
		case "iPhone5":
		case "AndroidHigh":
		case "PC&Mac":
			_shaderLODGame = 500;
			_shaderLODHome = 600;
			break;

		default:
			_shaderLODGame = 600;
			_shaderLODHome = 600;
			break;
		}
		// A device model match overrides the switch result with 500 for both scenes, whatever the
		// quality level.
		if(SystemInfo.deviceModel.Contains("SGH-I337"))
		{
			_shaderLODGame = 500;
			_shaderLODHome = 500;
		}

		// Applies the new limits to the current scene straight away, without waiting for the next
		// level load.
		UpdateShaderLOD();
	}
	
	private void SetupQualitySettingsEditor()
	{
		SetQualitySettingByName("PC&Mac");
		isTablet = false;
		canSetMaxAntiAliasingOnMenu = true;
	}

	private void SetupQualitySettingsAndroid()
	{
		// Minimal and Low both map to AndroidLow, High and VeryHigh both map to AndroidHigh, and
		// any other value falls back to AndroidLow.
		switch(AndroidQualitySettings.Quality)
		{
		case AndroidQuality.Minimal:
			SetQualitySettingByName("AndroidLow");
			break;
		case AndroidQuality.Low:
			SetQualitySettingByName("AndroidLow");
			break;
		case AndroidQuality.Medium:
			SetQualitySettingByName("AndroidMedium");
			break;
		case AndroidQuality.High:
			SetQualitySettingByName("AndroidHigh");
			break;
		case AndroidQuality.VeryHigh:
			SetQualitySettingByName("AndroidHigh");
			break;
		default:
			SetQualitySettingByName("AndroidLow");
			break;
		}

		Debug.Log("ROBIN::QUALITYSETTINGS::" + AndroidQualitySettings.Quality.ToString());

		isTablet = false;
		canSetMaxAntiAliasingOnMenu = false;
	}

	private void SetQualitySettingByName(string qualitySettingName)
	{
		int i;

		// The linear search leaves i equal to the array length when no name matches.
		for(i=0; i<QualitySettings.names.Length; ++i)
		{
			if(QualitySettings.names[i].Equals(qualitySettingName))
			{
				break;
			}
		}

		// An unknown name falls back to index 0, the first configured level.
		if(i >= QualitySettings.names.Length)
		{
			i = 0;
		}

		// The true argument tells Unity to apply expensive changes such as anti-aliasing as well.
		QualitySettings.SetQualityLevel(i, true);
		UpdateQualitySetup();
	}
	#endregion
}
