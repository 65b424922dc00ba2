using UnityEngine;

// What is shown above a character (the "CharInfo" element): its health bar, its status icon and text, and the texts
// it reports.
public class CharInfo : NUIElement
{
	public Transform healthBarParent;
	public UIProgressBar healthBar;
	public UITexture statusIcon;
	public UILabel statusText;
	public UILabel basicText;
	public UILabel quickText;

	public static CharInfo Create()
	{
		return Create<CharInfo>();
	}

	void Awake()
	{
		GetComponent(ref healthBarParent, "HealthBar");
		GetComponent(ref healthBar, "HealthBar/ProgressBar");
		GetComponent(ref statusIcon, "StatusIcon");
		GetComponent(ref statusText, "StatusText");
		GetComponent(ref basicText, "BasicText");
		GetComponent(ref quickText, "QuickText");
	}
}
