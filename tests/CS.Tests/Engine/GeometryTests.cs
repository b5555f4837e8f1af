/*
 * Checks the engine's position and polyline helpers on small hand-made shapes. It covers
 * point-in-polygon with border detection, the nearest offset along a polyline, and the point found
 * at an offset and a sideways distance. It also covers null-tolerant position addition, rounding
 * to a grid cell, and a counter that merges equal items.
 */
using CS.Engine.Containers;
using CS.Engine.Geometry;
using Xunit;

namespace CS.Tests.Engine
{
	/// <summary>
	/// The geometry rules that placing, snapping and packing rest on.
	/// </summary>
	public class GeometryTests
	{
		/// <summary>
		/// A 10 by 10 square with a corner at the origin; its corners and edges count as border.
		/// </summary>
		static readonly PositionList square = new PositionList(new Position(0d, 0d), new Position(0d, 10d), new Position(10d, 10d), new Position(10d, 0d));

		[Fact]
		public void Around_TellsInsideOutsideAndBorder()
		{
			Assert.Equal(AROUND_TYPE.INSIDE, square.Around(new Position(5d, 5d)));
			Assert.Equal(AROUND_TYPE.OUTSIDE, square.Around(new Position(15d, 5d)));
			Assert.Equal(AROUND_TYPE.OUTSIDE, square.Around(new Position(5d, -0.1)));
			Assert.Equal(AROUND_TYPE.ON_BORDER, square.Around(new Position(10d, 3d)));
			Assert.Equal(AROUND_TYPE.ON_BORDER, square.Around(new Position(0d, 0d)));
		}

		[Fact]
		public void NearestOffset_ClampsToTheEndsOnlyWhenAsked_AndPointAtOffsetFollowsTheLine()
		{
			var line = new PositionList(new Position(0d, 0d), new Position(10d, 0d), new Position(10d, 10d));
			// (12,3) is nearest to (10,3) on the second segment, which lies 10 + 3 = 13 along the
			// line. (-5,1) falls before the start, giving 0 when clamped and -5 when the first
			// segment is extended.
			Assert.Equal(13, line.NearestOffsetToPoint2D(new Position(12d, 3d), true), 6);
			Assert.Equal(0, line.NearestOffsetToPoint2D(new Position(-5d, 1d), true), 6);
			Assert.Equal(-5, line.NearestOffsetToPoint2D(new Position(-5d, 1d), false), 6);

			Assert.Equal(new Position(10d, 3d), line.PositionAtOffset2D(13, 0));
			// The second argument shifts sideways, so offset 13 with side 1 gives (9,3); 25 is
			// past the line's length of 20 and yields INVALID.
			Assert.Equal(new Position(9d, 3d), line.PositionAtOffset2D(13, 1));
			Assert.Equal(Position.INVALID, line.PositionAtOffset2D(25, 0));
		}

		[Fact]
		public void Positions_AddNullAsNothing_AndRoundToTheCell()
		{
			var p = new Position(3d, 4d);
			Assert.Equal(p, p + null);

			var q = new Position(7.4, -7.6);
			// On a 5 by 5 grid, 7.4 rounds to 5 and -7.6 rounds to -10.
			q.RoundToCell(5, 5);
			Assert.Equal(new Position(5d, -10d), q);
		}

		[Fact]
		public void Counter_MergesEqualItemsInFirstSeenOrder()
		{
			var a = new Counter<string>();
			a.Add("frame");
			a.Add("block", 3);
			var b = new Counter<string>();
			b.Add("module", 2);
			b.Add("frame", 2);
			// Adding b sums frame to 3 and appends module after block, keeping the order in which
			// items were first seen.
			a.Add(b);

			Assert.Equal(new[] { "frame", "block", "module" }, System.Linq.Enumerable.Select(a.Items, x => x.Object));
			Assert.Equal(new[] { 3, 3, 2 }, System.Linq.Enumerable.Select(a.Items, x => x.Count));
		}
	}
}
