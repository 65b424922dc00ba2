/*
 * Shows the localized privacy text in the pause menu's scrolling text page.
 */
using Zenmetor.Localization;

public class PrivacyContainer : PausePopupContainerWithText
{
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		base.Init(parentWindow, width, height);
		SetText(Strings.GetString("IDS_PRIVACY_DIALOG_TEXT"));
	}
}
