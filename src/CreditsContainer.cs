/*
 * Shows the localized credits text in the pause menu's scrolling text page.
 */
using Zenmetor.Localization;

public class CreditsContainer : PausePopupContainerWithText
{
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		base.Init(parentWindow, width, height);
		SetText(Strings.GetString("IDS_CREDITS_DIALOG_TEXT"));
	}
}
