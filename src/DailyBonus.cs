// The daily bonus. Its one caller (Singleton.cs) only initialises it at start and nothing reads it: there is no
// bonus to prepare.
public static class DailyBonus
{
	public static void Init()
	{
	}
}
