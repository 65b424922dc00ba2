// Stand-in for the Android device-quality probe (AndroidQualitySettings): rates the device's graphics tier. This host
// renders nothing, so it rates itself Low.
public static class AndroidQualitySettings
{
	public static AndroidQuality Quality { get { return AndroidQuality.Low; } }
}
