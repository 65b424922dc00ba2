namespace UI
{
	/// The symbols of UIUtil under the name some files give them ("using UIUtil = UI.Util;").
	public static class Util
	{
		public const string FpSymbol = UIUtil.FpSymbol;
		public const string SuitSymbol = UIUtil.SuitSymbol;
	}
}
