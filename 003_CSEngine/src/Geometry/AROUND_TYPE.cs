using System;

namespace CS.Engine.Geometry
{
	/// <summary>
	/// Where a point lies against a closed outline; a flag set lets callers test several at once.
	/// </summary>
	[Flags]
	public enum AROUND_TYPE
	{
		INSIDE = 1,
		OUTSIDE = 2,
		/// <summary>
		/// Within Config.POSITION_EPS of an edge.
		/// </summary>
		ON_BORDER = 4
	}
}
