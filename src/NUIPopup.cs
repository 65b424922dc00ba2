using UnityEngine;

public class NUIPopup : NUIWindow
{
	public const float DefaultFadeAlpha = 0.7f;

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Popup;
	}

	/// how much the screen behind the popup is darkened while it is the top popup
	public virtual float GetFadeAlpha()
	{
		return DefaultFadeAlpha;
	}

	/// a popup is drawn by a panel of its own, above the windows below it
	protected void CheckPanelExists()
	{
		if (GetComponent<UIPanel>() == null)
		{
			gameObject.AddComponent<UIPanel>();
		}
	}
}
