/*
 * Generic message popup with a title, a body text and a row or column of buttons. Awake creates
 * the button grid once. Each activation attaches and lays out the title and text label against
 * _background and plays a notification sound. Callers then use Init, which sets the texts and
 * empties the grid, before adding buttons with AddButton, because buttons added earlier would be
 * cleared.
 */
using UnityEngine;
using System;


public class InfoPopup : BasePopup {

    private UIPopupTitle _title;
    private UILabel _textLabel;
    /// <summary>
    /// Created once in Awake and kept across activations; Init clears it.
    /// </summary>
    protected UIGridLayout _buttons;


    public static InfoPopup Open() {
        return Open<InfoPopup>();
    }

    private void Awake() {
        // Built before any activation so that SetSize and SetHeight can resize it at any time.
        _buttons = new GameObject("Buttons").AddComponent<UIGridLayout>();
        Util.SetParentAndReset(_buttons.transform, transform);
        _buttons.Width = 1000f;
        SetZOrder(_buttons, -1);
    }

    protected override void OnActivate() {
        base.OnActivate();
        
        _title = AttachElement<UIPopupTitle>("PopupTitle");
        SetZOrder(_title, -1);
        LayoutAbsolute(_title, UIAnchorCustom.Side.Top, 0, -60, _background);
                        
        _textLabel = AttachLabel(34, 900);
        SetZOrder(_textLabel, -1);
        LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0, 45, _background);

		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0, 123, _background);

		// The effect is played and then disposed at once. When no effect named "notification" is
		// found it is null and nothing plays.
		var notificationSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
		if (notificationSound != null) {
			notificationSound.Play();
			notificationSound.Dispose();
		}
    }

    public void Init(string title, string text) {
        SetText(text);
        SetTitle(title.ToUpper());
        // Clearing comes last so that buttons from an earlier use are removed before the caller
        // adds new ones.
        _buttons.Clear();
    }

    ///
    /// This method sets text label and adjusts height to text size + margin
    ///
    public void SetText(string text) {
        _textLabel.text = text;
        
        // Height is the text height plus a fixed 500 margin, e.g. 200 gives 700. It is set
        // directly, so the button grid's size is not changed here.
        height = UIUtil.GetTextSize(_textLabel).y + 500;
    }

    public override void SetSize(float width, float height) {
        base.SetSize(width, height);
        // Keeps the grid 100 narrower than the popup: width 1100 gives 1000, the same as the
        // default set in Awake.
        _buttons.Width = width - 100;
        _buttons.UpdateLayout();
    }
    
    public void SetHeight(float height) {
        this.height = height;
        _buttons.Height = height;
        _buttons.UpdateLayout();
    }

    public void SetTitle(string text) {
        _title.label.text = text;
        if(_title != null) {
            // An empty title is faded to alpha 0 rather than deactivated; SetTitleActive
            // deactivates it.
            _title.SetAlpha(text != string.Empty ? 1 : 0);
        }
    }

    public UIMainButton AddButton(string text)
    {
        return AddButton(text, UIMainButton.Style.Normal);
    }

    public UIMainButton AddButton(string text, UIMainButton.Style style)
    {
        return AddButton(text, style, null);
    }

    public UIMainButton AddButton(string text, UIMainButton.Style style, Action action)
    {
        return AddButton(text, style, action, true);
    }
    
    /// <summary>
    /// The shorter overloads end here with Normal style, no action and close set to true. onClick
    /// is reset so handlers from the prefab do not fire. Close is subscribed before action, so on
    /// click it runs first. The appear delay grows 0.2 s per column already in the grid (colCount 2
    /// gives 0.4 s). Col is passed to AddItemInCol or AddItemInRow depending on AddToCol.
    /// </summary>
    public UIMainButton AddButton(string text, UIMainButton.Style style, Action action, bool close, int Col = 0, bool AddToCol = false)
    {
        UIMainButton button = AttachPrefab<UIMainButton>("MainButton");
        button.SetText(text);
        button.onClick = null;
        button.SetStyle(style);
        button.FitSizeToText();
        if(close)
        {
            button.onClick += Close;
        }
        if(action != null)
        {
            button.onClick += action;
        }
        button.PlayAppearAnimation(_buttons.colCount * 0.2f);
        button.pressSound = "generic_button_tap";
        if (AddToCol)
            _buttons.AddItemInCol(button.gameObject, Col);
        else
            _buttons.AddItemInRow(button.gameObject, Col);

        return button;
    }

    public void SetTitleActive(bool value) {
        _title.gameObject.SetActive(value);
    }

    public void SetLabelActive(bool value) {
        _textLabel.gameObject.SetActive(value);
    }

    public void CenterButtons() {
        // Moves the grid to the background's centre; BottomButtons restores the bottom position
        // used at activation.
        LayoutAbsolute(_buttons, UIAnchorCustom.Side.Center, 0, 0, _background);
    }

    public void BottomButtons() {
        LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0, 123, _background);
    }
}
