using System;
using System.Collections.Generic;

namespace CS.Engine.Geometry
{
	/// <summary>
	/// A polyline, or a closed outline whose last point joins the first. The list keeps copies of
	/// the positions it is given; null stays null. Offsets are lengths along the polyline from
	/// its first point.
	/// </summary>
	public class PositionList : List<Position>
	{
		#region Construction
		public PositionList(params Position[] positions) : this((IEnumerable<Position>)positions) { }

		public PositionList(IEnumerable<Position> positions)
		{
			foreach (var p in positions)
				PushBack(p);
		}
		#endregion

		public void PushBack(Position position)
		{
			Add(position is null ? null : new Position(position));
		}

		/// <summary>
		/// Shifts every point by the same vector.
		/// </summary>
		public void AddPosition(Position shift)
		{
			ForEach(p => p?.Add(shift));
		}

		/// <summary>
		/// Place of the point against the closed outline; ON_BORDER within Config.POSITION_EPS of
		/// an edge.
		/// </summary>
		public AROUND_TYPE Around(Position point)
		{
			bool inside = false;
			for (int i = 0, j = Count - 1; i < Count; j = i++)
			{
				Position a = this[j], b = this[i];
				if (pointAt(a, b, segmentParam(a, b, point, true)).DistanceTo2D(point) <= Config.POSITION_EPS)
					return AROUND_TYPE.ON_BORDER;
				// Even-odd rule: count the edges crossed by a ray from the point towards +X.
				if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
					inside = !inside;
			}
			return inside ? AROUND_TYPE.INSIDE : AROUND_TYPE.OUTSIDE;
		}

		/// <summary>
		/// Offset of the polyline point nearest to the given one. Without clamp the first and last
		/// segments extend beyond the ends, so the offset may fall below 0 or past the length.
		/// NaN for fewer than two points.
		/// </summary>
		public double NearestOffsetToPoint2D(Position point, bool clamp)
		{
			double start = 0, nearest = double.NaN, minDistance = double.MaxValue;
			for (int i = 0; i + 1 < Count; i++)
			{
				Position a = this[i], b = this[i + 1];
				double t = segmentParam(a, b, point, false);
				if (clamp || i > 0)
					t = Math.Max(t, 0);
				if (clamp || i + 2 < Count)
					t = Math.Min(t, 1);
				double length = a.DistanceTo2D(b);
				double distance = pointAt(a, b, t).DistanceTo2D(point);
				if (distance < minDistance)
				{
					minDistance = distance;
					nearest = start + t * length;
				}
				start += length;
			}
			return nearest;
		}

		/// <summary>
		/// The point at the offset along the polyline, moved sideOffset to the left of the way.
		/// INVALID when the offset lies off the polyline.
		/// </summary>
		public Position PositionAtOffset2D(double offset, double sideOffset)
		{
			double start = 0;
			for (int i = 0; i + 1 < Count; i++)
			{
				Position a = this[i], b = this[i + 1];
				double length = a.DistanceTo2D(b);
				double along = offset - start;
				if (length > 0 && along >= -Config.POSITION_EPS && along <= length + Config.POSITION_EPS)
				{
					Position dir = (b - a) * (1 / length);
					return a + dir * along + new Position(-dir.Y, dir.X) * sideOffset;
				}
				start += length;
			}
			return Position.INVALID;
		}

		/// <summary>
		/// Parameter t of the projection of p on the line a + (b - a) * t; 0 when a and b coincide.
		/// </summary>
		private static double segmentParam(Position a, Position b, Position p, bool clamp)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y, length2 = dx * dx + dy * dy;
			double t = length2 == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length2;
			return clamp ? Math.Clamp(t, 0, 1) : t;
		}

		private static Position pointAt(Position a, Position b, double t)
		{
			return a + (b - a) * t;
		}
	}
}
