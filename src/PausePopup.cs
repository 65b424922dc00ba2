/*
 * Pause menu with a column of menu titles and one content page beside it. A title either swaps the
 * page, removing the previous one, or runs an action. Titles are dimmed to half opacity, and the
 * selected one is restored to full. More Games is lit when added and is never dimmed by selection.
 * Releases routed to OnMagicButtonPress drive a hidden gesture that opens the secret page.
 */
using Zenmetor.Kontagent;
using Zenmetor.Localization;

//----------------------------------------------------------------------------

public class PausePopup : BasePopup
{
	UIGridLayout _menuGrid;
	UIPopupTitle _selected;

	PausePopupContainer _currentContainer;

	public static PausePopup Open()
	{
		return NUIWindow.Open<PausePopup>(soundName : null);	// popup's custom sound
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		// True when the loader is not in the game scene; this case gets a 1500x1000 background, a
		// close button and the full menu. The game scene gets 1000x900 and settings only.
		bool inMission = !Loader.IsGameScene();

		UIUtil.SetSize(_background, inMission ? 1500 : 1000, inMission ? 1000 : 900);

		_menuGrid = AttachElement<UIGridLayout>();
		_menuGrid.Height = UIUtil.GetHeight(_background);
		Util.SetLocalZ(_menuGrid.cachedTransform, -10F);
		LayoutAbsolute(_menuGrid, UIAnchorCustom.Side.Left, 65F, 0F, _background);

		closeButtonEnabled = inMission;

		if (inMission)
		{
			AddMenuItem<SettingsContainer>(Strings.GetString("SETTINGS"));
			if (Singleton.data.mgmCodes.enabled)
			{
				AddMenuItem("mgmCode", Strings.GetString("ENTER THE CODE"), () => Singleton.nui.ShowMGMCodePopup());
			}
			AddMenuItem<AboutContainer>(Strings.GetString("ABOUT"));
			AddMenuItem<CreditsContainer>(Strings.GetString("CREDITS"));
			AddMenuItem<HelpContainer>(Strings.GetString("HELP"));
			AddMenuItem("privacy", Strings.GetString("PRIVACY/TERMS"), () => UnityEngine.Application.OpenURL("http://www.studio.example/legal"));
			ToggleMenuItem(AddMenuItem("moregames", Strings.GetString("MORE GAMES"), UnityEngine.Color.green, () => App.Instance.GetMoreGames()), true);
		}

		// Settings opens first in both cases; its title is highlighted only where it was added.
		SelectContainer<SettingsContainer>();

		// Removed again in OnDeactivate, so repeated activations do not stack handlers.
		_closeButton.onPress += OnMagicButtonPress;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		
		_closeButton.onPress -= OnMagicButtonPress;
	}

	void SelectContainer<T>() where T : PausePopupContainer 
	{
		if (_currentContainer != null)
		{
			_currentContainer.Remove();
		}

		float posX = Loader.IsGameScene() ? 0F : 200F;

		_currentContainer = (PausePopupContainer)AttachElement<T>();
		Util.SetLocalX(_currentContainer.cachedTransform, posX);
		// Example: a 1500x1000 background with posX 200 gives a 930x900 page; 1000x900 with posX 0
		// gives 630x800.
		_currentContainer.Init(this, UIUtil.GetWidth(_background) - posX - 370F, UIUtil.GetHeight(_background) - 100F);

		SelectMenuItem(typeof(T).ToString());
	}
	
	void AddMenuItem<T>(string title) where T : PausePopupContainer
	{
		AddMenuItem(typeof(T).ToString(), title, () => SelectContainer<T>());
	}
	
	UIPopupTitle AddMenuItem(string id, string title, System.Action onClick)
	{
		return AddMenuItem(id, title, UnityEngine.Color.white, onClick);
	}
	
	UIPopupTitle AddMenuItem(string id, string title, UnityEngine.Color color, System.Action onClick)
	{
		UIPopupTitle newItem = AttachElement<UIPopupTitle>("PopupTitle");
		// The id becomes the object name that SelectMenuItem looks up under the wrapping
		// Container.
		newItem.name = id;
		UIUtil.SetFontSize(newItem.label, 29F);
		newItem.label.text = title;
		if (color != UnityEngine.Color.clear)
		{
			newItem.label.color = color;
		}

		newItem.AddTempComponent<UnityEngine.BoxCollider>();

		UIBaseButton button = newItem.AddTempComponent<UIBaseButton>();
		button.boxCollider.size = new UnityEngine.Vector3(435F, 180F, 0F);
		button.onClick = onClick;

		ToggleMenuItem(newItem, false);

		var container = new UnityEngine.GameObject("Container");
		Util.AddChildAndReset(container.transform, newItem.cachedTransform);

		Util.SetLocalX(newItem.cachedTransform, newItem.label.relativeSize.x * UIUtil.GetWidth(newItem.label) / 2F);

		_menuGrid.AddItemInCol(container);

		return newItem;
	}

	protected void SelectMenuItem(string id)
	{
		ToggleMenuItem(_selected, false);
		_selected = null;

		// Ids with no matching title leave nothing highlighted.
		var selectedItem = Util.FindChild(_menuGrid, "Container/" + id);
		if (selectedItem != null)
		{
			_selected = selectedItem.GetComponent<UIPopupTitle>();
		}
		ToggleMenuItem(_selected, true);
	}

	void ToggleMenuItem(UIPopupTitle item, bool on)
	{
		if (item != null)
		{
			item.label.alpha = on ? 1F : 0.5F;
			item.line.alpha = on ? 1F : 0.5F;
		}
	}

	int magic = 0;
	public void OnMagicButtonPress(bool isPressed)
	{	
		if (!isPressed)
		{
			// Counts releases within 0.1 viewport units of the bottom-right corner. After two such
			// releases, this release and every later one opens the secret page.
			var magicPos = UICamera.currentCamera.ScreenToViewportPoint(UICamera.currentTouch.pos);

			if (UnityEngine.Vector3.Distance(magicPos, new UnityEngine.Vector3(1F, 0F, magicPos.z)) < 0.1F)
			{
				magic++;
			}

			if (magic > 1)
			{
				SelectContainer<SecretContainer>();
			}
		}
	}
}
