namespace CS.Engine
{
	public static class Config
	{
		/// <summary>
		/// Coordinates closer than this (in mm) count as the same point.
		/// </summary>
		public static readonly double POSITION_EPS = 0.00001;
	}
}
