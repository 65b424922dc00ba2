/*
 * Pause menu that builds its buttons at runtime. Continue is always added; Quit is added only in a
 * mission once the tutorial has reached its final state. A click closes the popup before running
 * the button's action. Pressing every button within a second of each other also closes it.
 */
using System.Collections.Generic;
using ZenmetorCore;
using Zenmetor.Localization;
using UnityEngine;

//----------------------------------------------------------------------------

public class OldPausePopup : NUIPopup
{
	float spacingY = 40;
	int _buttonsCount;
	HashSet<int> _buttons = new HashSet<int>();
	UISprite _backSprite;
	UIGridLayout _buttonsGrid;
	float _buttonHeight;
	
	float _lastMagic;
	
	public static PausePopup Open()
	{
		return NUIWindow.Open<PausePopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	void Awake()
	{
		_backSprite = transform.Find("Back").GetComponent<UISprite>();
		_buttonsGrid = transform.Find("Buttons").GetComponent<UIGridLayout>();

		bool inMission = Loader.IsGameScene();
		
		AddButton(Strings.GetString("Continue"), () => {});

		var stats = Singleton.playerInfo.stats;
		string tutorialState = stats.tutorialState;
		if (inMission && tutorialState == Tutorial.FinalStateName)
		{
			AddButton(Strings.GetString("Quit"), Scene.Mission.ExitMission);
		}

		// Spacing sits above each button and below the last; e.g. two 80-unit buttons give
		// (40+80)*2+40 = 280.
		float height = (spacingY + _buttonHeight) * _buttonsCount + spacingY;
		_buttonsGrid.Height = height;
		
		_buttonsGrid.UpdateLayout();
		
		// resize background
		UIUtil.SetSize(_backSprite, UIUtil.GetWidth(_backSprite), height + spacingY * 2);
	}

	void AddButton(string text, System.Action action)
	{
		var simpleButton = Util.CreateGameObject("ZombieButton").GetComponent<UISimpleButton>();
		_buttonHeight = UIUtil.GetHeight(simpleButton.GetComponentInChildren<UISprite>());
		_buttonsGrid.AddItem(simpleButton.gameObject, 0, _buttonsCount);

		simpleButton.SetText(text);
		
		simpleButton.onClick += () => 
		{ 
			Close(); 
			action();
		};

		// Copied into a local so each press handler keeps its own index, not the counter's later
		// value.
		int buttonNum = _buttonsCount;
		simpleButton.onPress += (bool isPressed) => Magic(buttonNum);

		_buttonsCount++;
	}

	void Magic(int buttonNum)
	{
		// A gap of over a second starts a new sequence; once all distinct indices have been
		// pressed, the popup closes.
		if (Time.realtimeSinceStartup - _lastMagic > 1F)
		{
			_buttons.Clear();
		}
		_lastMagic = Time.realtimeSinceStartup;
		
		_buttons.Add(buttonNum);
		if (_buttons.Count == _buttonsCount)
		{
			Close();
		}
	}
}
