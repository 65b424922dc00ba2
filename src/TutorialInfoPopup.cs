using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

/// <summary>
/// A tutorial dialog with a title, text, speaker portrait and up to two buttons; each button closes
/// the popup after its callback.
/// </summary>
public class TutorialInfoPopup : NUIPopup
{
	UIPopupTitle _title;
	UILabel _textLabel;
	UIMainButton _button1;
	UIMainButton _button2;

	UISprite _speakerTexture;
	UILabel _speakerLabel;

	public static TutorialInfoPopup Open()
	{
		return NUIWindow.Open<TutorialInfoPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	void Awake()
	{
		GetComponent(ref _title, "Title");
		GetComponent(ref _textLabel, "TextLabel");
		GetComponent(ref _button1, "Button1");
		GetComponent(ref _button2, "Button2");

		GetComponent(ref _speakerTexture, "SpeakerTexture");
		GetComponent(ref _speakerLabel, "SpeakerInfo/Label");
		
		// Both buttons share the tap sound.
		_button1.pressSound = "generic_button_tap";
		_button2.pressSound = "generic_button_tap";
	}

	/// <summary>
	/// Initializes a tutorial popup with a single button
	/// </summary>
	/// <param name="title">Title text</param>
	/// <param name="text">Tutorial text</param>
	/// <param name="buttonText">Button text</param>
	/// <param name="speaker">Choose speaker *for image*</param>
	/// <param name="onClick">On button click event</param>
	public void Init(string title, string text, string buttonText, Tutorial.Speakers speaker, System.Action onClick = null)
	{
		// Passing null as the first text hides the first button, so the single button shown is the
		// second one.
		Init(title, text, null, buttonText, UIMainButton.Style.Normal, UIMainButton.Style.Normal, speaker, null, onClick);
	}

	/// <summary>
	/// Initializes a tutorial popup; first button will not be visible if buttonText1 is set to null or empty
	/// If buttonText2 is set to null or empty second button will not be visible 
	/// </summary>
	/// <param name="title">Title text</param>
	/// <param name="text">Tutorial text</param>
	/// <param name="buttonText1">First button text</param>
	/// <param name="buttonText2">Second button text</param>
	/// <param name="buttonStyle1">First button appearance</param>
	/// <param name="buttonStyle2">Second button appearance</param>
	/// <param name="speaker">Choose speaker *for image*</param>
	/// <param name="onClick1">On first button click event</param>
	/// <param name="onClick2">On second button click event</param>
	public void Init(string title, string text, string buttonText1, string buttonText2,
	                 UIMainButton.Style buttonStyle1, UIMainButton.Style buttonStyle2,
		             Tutorial.Speakers speaker, System.Action onClick1, System.Action onClick2)
	{
		_title.SetText(title);
		_textLabel.text = text;

		// first button
		_button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
		if (_button1.gameObject.activeSelf)
		{
			_button1.SetText(buttonText1);
			_button1.SetStyle(buttonStyle1);
			// Assignment replaces earlier handlers, so re-initializing does not stack callbacks.
			// Close is chained after the caller's action, which may be null.
			_button1.onClick = onClick1;
			_button1.onClick += Close;
		}

		// second button
		_button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
		if (_button2.gameObject.activeSelf)
		{
			_button2.SetText(buttonText2);
			_button2.SetStyle(buttonStyle2);
			_button2.onClick = onClick2;
			_button2.onClick += Close;
		}

		// speaker	
		_speakerTexture.spriteName = (speaker == Tutorial.Speakers.Kim ? "TutorialBodyKim" : "TutorialBodyMaddox");
		// The portrait is drawn at 1.1 times its sprite size.
		UIUtil.ResizeToSpriteSize(_speakerTexture, 1.1F);
		_speakerLabel.text = speaker == Tutorial.Speakers.Kim ? Strings.GetString("Jae Kim") : Strings.GetString("Jae Mattox");
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		var sound = SoundManager.Instance.GetEffect("notification");
		// A missing effect is skipped. Otherwise playback starts and the handle is then disposed.
		if (sound != null)
		{
			sound.Play();
			sound.Dispose();
		}
	}
}
