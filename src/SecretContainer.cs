/*
 * Hidden diagnostics page opened by the pause menu's corner gesture. It widens by 250 in the game
 * scene and lists the frame rate, build tag, bundle id, and the asset bundle tag and A/B variant
 * when those are resolved. It also lists the analytics user id and fixed service configuration
 * values. Leaving the page resets the frame rate counter while the singleton exists.
 */
using Zenmetor.ABTesting;
using Zenmetor.AssetBundles;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.Kontagent;
using Zenmetor.UnityBuildSystem;

public class SecretContainer : PausePopupContainerWithText
{
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		width += Loader.IsGameScene() ? 250 : 0;
		base.Init(parentWindow, width, height);

		// The game scene pause popup hides its close button, so this page turns it on to give a
		// way out.
		parentWindow.closeButtonEnabled = true;

		var text = string.Empty;
		text += "Fps info: " + Singleton.fpsCounter.GetText(true) + "\n";
		text += "Build tag: " + BuildInfo.buildTag + "\n";
		text += "Bundle Id: " + BuildInfo.bundleId + "\n";
		var assetBundlesInfo = DynamicContent.AssetBundlesIndexInfo;
		if (assetBundlesInfo != null) text += "Bundles TAG: " + assetBundlesInfo.BuildTag + "\n";
		var abtest = DynamicContent.ABTestingResolution;
		if (abtest != null) text += "AB group: " + abtest.VariantId + "\n";
		text += "PH Token: <PH_TOKEN>\n";
		text += "PH Secret: <PH_SECRET>\n";
		text += "TJ Id: <TJ_APP_ID>\n";
		text += "TJ App Secret: <TJ_APP_SECRET>\n";
		text += "TJ PPEID: <TJ_PPEID>\n";
		text += "Kontagent key: <KONTAGENT_KEY>\n";
		text += "Kontagent user ID: " + Kontagent.GetUserID() + "\n";
		text += "AssetBundles url: http://assets.example/robocop-live\n";
		text += "Ad Space Name: <AD_SPACE_NAME>\n";
		text += "Live API key: <LIVE_API_KEY>\n";
		text += "Live Reward Secret Key: <LIVE_REWARD_SECRET_KEY>\n";
		text += "AdColony AppID: <ADCOLONY_APP_ID>\n";
		text += "AdColony Zone: <ADCOLONY_ZONE_ID>\n";
		text += "ChartBoost AppID: <CHARTBOOST_APP_ID>\n";
		text += "ChartBoost AppSign: <CHARTBOOST_APP_SIGNATURE>\n";
		text += "MAT Advertiser ID: <MAT_ADVERTISER_ID>\n";
		text += "MAT Conversion Key: <MAT_CONVERSION_KEY>\n";
		text += "Facebook App ID: <FACEBOOK_APP_ID>\n";
		text += "Facebook App Secret: <FACEBOOK_APP_SECRET>\n";
		text += "Rate me url: market://details?id=<APP_PACKAGE_ID>\n";
		text += "Android market key: <ANDROID_MARKET_KEY>\n";

		SetText(text);

		base.OnActivate();
	}

	protected override void OnDeactivate()
	{
		if (Singleton.Exists())
		{
			Singleton.fpsCounter.Reset();
		}
	}
}
