/*
 * Fills the pause menu's About page with localized text formatted from the bundle version, the
 * build tag and the plugin licenses, once the base class has built the scrolling label.
 */
using static AJavaTools;
using Zenmetor.Localization;
using Zenmetor.Plugins.AJavaTools_Private;
using Zenmetor.UnityBuildSystem;

public class AboutContainer : PausePopupContainerWithText
{
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		base.Init(parentWindow, width, height);

		SetText(Strings.GetStringFormat("IDS_ABOUT_DIALOG_TEXT_ANDROID", BuildInfo.bundleVersion, Properties.GetBuildTag(),
		                                Licensing.GetPluginsLicenses()));
	}
}
