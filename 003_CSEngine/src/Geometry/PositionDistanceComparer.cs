/*
 * Ranks PositionDistance items nearest first, through one shared instance.
 */
using System.Collections.Generic;

namespace CS.Engine.Geometry
{
	/// <summary>
	/// Orders by Distance, nearest first.
	/// </summary>
	public class PositionDistanceComparer : IComparer<PositionDistance>
	{
		public static readonly PositionDistanceComparer Instance = new PositionDistanceComparer();

		public int Compare(PositionDistance x, PositionDistance y)
		{
			// Ties give 0, and List.Sort is unstable, so tied items end in no set order.
			return x.Distance.CompareTo(y.Distance);
		}
	}
}
