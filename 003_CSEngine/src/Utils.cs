namespace CS.Engine
{
	/// <summary>
	/// Number texts for names and the specification, without trailing zeros, in the current
	/// culture: ToStr keeps up to 2 decimals (3.7, 40), ToStrPrecise up to 3 (weights, 1.134).
	/// </summary>
	public static class Utils
	{
		private const string FORMAT = "0.##";
		private const string PRECISE_FORMAT = "0.###";

		public static string ToStr(this decimal value) { return value.ToString(FORMAT); }
		public static string ToStr(this double value) { return value.ToString(FORMAT); }
		public static string ToStrPrecise(this decimal value) { return value.ToString(PRECISE_FORMAT); }
		public static string ToStrPrecise(this double value) { return value.ToString(PRECISE_FORMAT); }
	}
}
