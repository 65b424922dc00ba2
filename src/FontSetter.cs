// Points the interface's proxy fonts (NUI.proxyFont, proxyWideFont, proxyDistortionFont) at the fonts of the current
// locale; called at start and when the locale changes. Every supported locale (Const.supportedLocales) is written
// in the fonts the proxies load with, so there is nothing to swap.
public static class FontSetter
{
	public static void ResetCurrentFont()
	{
	}
}
