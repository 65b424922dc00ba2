/*
 * Settings page: sliders for sound, music and sensitivity, plus a notifications toggle, one per
 * grid row. In the game scene it adds Resume and, unless the tutorial runs, Quit Mission with a
 * confirmation dialog, and it pauses sound until Resume. Sliders write settings as they move;
 * deactivating the page runs the save chain.
 */
using Zenmetor.Localization;
using ZenmetorCore;
using Zenmetor.SoundManager;
using UnityCommon;

public class SettingsContainer : PausePopupContainer
{
	const float textPosX = -15;

	System.Action _onActivate = () => {};
	System.Action _onSave = () => {};
	System.Action _onCancel = () => {};
	
	UIMainButton _acceptButton;
	UIMainButton _cancelButton;

	UIGridLayout _elementsLayout;
	int _settingsCount = 0;

	public override void Init(PausePopup parentWindow, float width, float height)
	{
		bool inMission = Loader.IsGameScene();
		bool tutorialRunning = Tutorial.IsRunning();

		if (inMission)
		{
			if (!tutorialRunning)
			{
				UIMainButton quitButton = AttachPrefab<UIMainButton>("MainButton");
				SetZOrder(quitButton, -1);
				Util.SetLocal(quitButton.cachedTransform, -200F, -height / 2 + 75F, -5F);
				quitButton.SetText(Strings.GetString("QUIT\nMISSION"));
				quitButton.SetStyle(UIMainButton.Style.Negative);
				quitButton.FitSizeToText();
				// Releases of Quit also feed the parent's hidden corner gesture.
				quitButton.onPress = parentWindow.OnMagicButtonPress;
				quitButton.onClick = () => 
					{
						var dialog = InfoPopup.Open();
						dialog.Init(Strings.GetString("Quit Mission?"), Strings.GetString("Are you sure you want to quit mission? (All progress will be lost)."));
						dialog.AddButton(Strings.GetString("YES"), UIMainButton.Style.Negative, () =>
						 	{
								parentWindow.Close();
								Scene.Mission.ExitMission();
							}
						);
						dialog.AddButton(Strings.GetString("NO"), UIMainButton.Style.Positive);
					};
			}
			
			UIMainButton continueButton = AttachPrefab<UIMainButton>("MainButton");
			SetZOrder(continueButton, -1);
			// Without Quit, Resume is centered at 0; otherwise it sits at 200, opposite Quit at
			// -200.
			Util.SetLocal(continueButton.cachedTransform, tutorialRunning ? 0 : 200, -height / 2 + 75F, -5F);
			continueButton.SetText(Strings.GetString("RESUME"));
			continueButton.SetStyle(UIMainButton.Style.Positive);
			continueButton.FitSizeToText();
			continueButton.onClick = () => parentWindow.Close();
			
			SoundManager.Instance.PauseSoundSystem(0.2F);
			// Runs after the close handler, resuming sound with the same 0.2 used to pause it.
			continueButton.onClick += () => SoundManager.Instance.ResumeSoundSystem(0.2F);
		}

		_elementsLayout = AttachElement<UIGridLayout>();
		// In the game scene, 250 of the height is left for the buttons and the grid is raised by
		// 100.
		_elementsLayout.Height = height - (inMission ? 250 : 0);
		Util.SetLocal(_elementsLayout.cachedTransform, 0, inMission ? 100 : 0, 0);
		SetZOrder(_elementsLayout, -1);

		var colors = Singleton.nui.colors;
		var ss = Singleton.settings;

		// Volumes use a curved scale: the slider shows volume^(1/2.5) and stores value^2.5. For
		// example, slider 0.5 stores about 0.177, and volume 0.5 shows about 0.758.
		System.Func<float> soundValueGetter = () => UnityEngine.Mathf.Pow(ss.SoundVolume, 1F/2.5F);
		System.Func<float, float> soundValueSetter = val => { ss.SoundVolume = UnityEngine.Mathf.Pow(val, 2.5F); return val; };
		
		System.Func<float> musicValueGetter = () => UnityEngine.Mathf.Pow(ss.MusicVolume, 1F/2.5F);
		System.Func<float, float> musicValueSetter = val => { ss.MusicVolume = UnityEngine.Mathf.Pow(val, 2.5F); return val; };
		
		AddSlider(Strings.GetString("Sound"), soundValueGetter, soundValueSetter, colors.settingSound, "generic_button_tap");
		AddSlider(Strings.GetString("Music"), musicValueGetter,  musicValueSetter, colors.settingMusic);
		// The slider shows half the stored sensitivity; e.g. a stored 1.5 shows 0.75.
		AddSlider(Strings.GetString("Sensitivity"), () => ss.Sensitivity / 2F, val => {ss.Sensitivity = val * 2F; return val;}, colors.settingSensitivity);

		AddToggle( Strings.GetString("Notifications"),  () => ss.Notifications,  val => ss.Notifications = val);
	
		// Added after every control has registered, so settings are persisted only after all
		// values are written back.
		_onSave += () => Singleton.settings.Save();
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		_onSave();	
	}

	void AddSlider(string title, System.Func<float> valueGetter, System.Func<float, float> valueSetter, UnityEngine.Color c)
	{
		AddSlider(title, valueGetter, valueSetter, c, string.Empty);
	}

	void AddSlider(string title, System.Func<float> valueGetter, System.Func<float, float> valueSetter, UnityEngine.Color c, string soundName)
	{
		var obj = new UnityEngine.GameObject("setting" + _settingsCount);
		var anchor = obj.transform;
		SetZOrder(anchor, -1);

		var label = AttachLabel(29f, 0, anchor);
		label.pivot = UIWidget.Pivot.Right;
		label.transform.localPosition = new UnityEngine.Vector3(textPosX, 0f, -1f);
		label.text = title;
		
		// Captured when the row is built, so the cancel action restores the value the page opened
		// with.
		float currentValue = valueGetter();

		var slider = AttachPrefab<UISimpleSlider>("SettingSlider", anchor);
		slider.SetColor(c);
		slider.transform.localPosition = new UnityEngine.Vector3(50f, 0f, 0f);
		// Writes on every change; the save action writes the final position again.
		slider.onValueChanged = val => valueSetter(val);
		slider.progressValue = currentValue;
		slider.SetEndSmoothedSoundName(soundName);

		// Post-increment gives each row its own grid index and names the next row's object.
		_elementsLayout.AddItem(anchor, 0, _settingsCount++);
		
		_onSave += () => valueSetter(slider.progressValue);
		_onCancel += () => valueSetter(currentValue);
	}

	void AddToggle(string title, System.Func<bool> valueGetter, System.Action<bool> valueSetter)
	{
		var obj = new UnityEngine.GameObject("setting" + _settingsCount);
		var anchor = obj.transform;
		SetZOrder(anchor, -1);

		var label = AttachLabel(29f, 0, anchor);
		label.pivot = UIWidget.Pivot.Right;
		label.transform.localPosition = new UnityEngine.Vector3(textPosX, 0f, -1f);
		label.text = title;

		var toggle = AttachPrefab<UISettingsToggle>("SettingToggle", anchor);
		Util.SetLocalX(toggle.transform, 200F);
		toggle.toggle = valueGetter();

		_elementsLayout.AddItem(anchor, 0, _settingsCount++);
		
		// The toggle reaches settings only through the save action; the activate action reloads
		// its shown state from settings.
		_onActivate += () => toggle.toggle = valueGetter();
		_onSave += () => valueSetter(toggle.toggle);
		_onCancel += () => valueSetter(valueGetter());
	}
}
