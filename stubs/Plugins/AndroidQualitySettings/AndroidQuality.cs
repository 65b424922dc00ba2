// Stand-in for the Android device-quality probe's tiers.
public enum AndroidQuality
{
	Minimal,
	Low,
	Medium,
	High,
	VeryHigh,
}
