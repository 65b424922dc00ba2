/*
 * Shows the localized help text in the pause menu's scrolling text page.
 */
using Zenmetor.Localization;

public class HelpContainer : PausePopupContainerWithText
{
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		base.Init(parentWindow, width, height);
		SetText(Strings.GetString("IDS_HELP_DIALOG_TEXT"));
	}
}
