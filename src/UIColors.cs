using UnityEngine;

/// The interface's colours (on the UI root).
public class UIColors : MonoBehaviour
{
	public Color mainButtonNormal = new Color(0.25f, 0.45f, 0.6f);
	public Color mainButtonPositive = new Color(0.2f, 0.6f, 0.3f);
	public Color mainButtonNegative = new Color(0.7f, 0.2f, 0.2f);
	public Color mainButtonDisabled = new Color(0.3f, 0.3f, 0.3f);
	public Color mainButtonMisc = new Color(0.6f, 0.45f, 0.15f);
	public Color mainButtonSwap = new Color(0.45f, 0.3f, 0.6f);

	public Color statsPositive = new Color(0.3f, 0.9f, 0.3f);
	public Color statsNegative = new Color(0.9f, 0.25f, 0.25f);

	public Color energyColor = new Color(0.35f, 0.85f, 1f);

	public Color settingSound = new Color(0.3f, 0.7f, 1f);
	public Color settingMusic = new Color(0.6f, 0.4f, 1f);
	public Color settingSensitivity = new Color(1f, 0.7f, 0.3f);
	public Color settingKnobOn = new Color(0.3f, 0.9f, 0.3f);
	public Color settingKnobOff = new Color(0.5f, 0.5f, 0.5f);

	/// colour of each tier, from tier 0 on; a higher tier takes the last one
	public Color[] tierColors = new Color[]
	{
		new Color(0.6f, 0.6f, 0.6f),
		new Color(0.3f, 0.7f, 1f),
		new Color(0.6f, 0.4f, 1f),
		new Color(1f, 0.6f, 0.2f),
		new Color(1f, 0.3f, 0.3f)
	};

	public Color GetTierColor(int tier)
	{
		if (tierColors == null || tierColors.Length == 0)
		{
			return Color.white;
		}
		return tierColors[Mathf.Clamp(tier, 0, tierColors.Length - 1)];
	}
}
