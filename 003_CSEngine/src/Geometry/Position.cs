using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.Engine.Geometry
{
	/// <summary>
	/// A point or a shift on the plane, in mm. Coordinates within Config.POSITION_EPS are equal.
	/// A null operand of + or - counts as zero, so adding a null position adds nothing.
	/// </summary>
	[DataContract]
	public class Position
	{
		#region Construction
		public Position() { }

		public Position(double x, double y)
		{
			X = x;
			Y = y;
		}

		public Position(decimal x, decimal y) : this((double)x, (double)y) { }

		public Position(Position other) : this(other.X, other.Y) { }
		#endregion

		/// <summary>
		/// A new (0, 0) on each read, so changing it in place affects no one else.
		/// </summary>
		public static Position Zero => new Position(0d, 0d);

		/// <summary>
		/// Result of a failed calculation: NaN coordinates, which stay invalid through arithmetic
		/// and equal only another invalid position.
		/// </summary>
		public static Position INVALID => new Position(double.NaN, double.NaN);

		[DataMember, XmlAttribute]
		public double X { get; set; }

		[DataMember, XmlAttribute]
		public double Y { get; set; }

		#region In place changes
		public void Add(Position shift)
		{
			if (shift is null) return;
			X += shift.X;
			Y += shift.Y;
		}

		/// <summary>
		/// Turns the vector about the origin by angle radians, counterclockwise.
		/// </summary>
		public void Rotate2D(double angle)
		{
			double cos = Math.Cos(angle), sin = Math.Sin(angle);
			(X, Y) = (X * cos - Y * sin, X * sin + Y * cos);
		}

		/// <summary>
		/// Snaps each coordinate to the nearest multiple of its cell size; halves go away from zero.
		/// </summary>
		public void RoundToCell(decimal cellX, decimal cellY)
		{
			X = roundTo(X, (double)cellX);
			Y = roundTo(Y, (double)cellY);
		}

		private static double roundTo(double value, double cell)
		{
			return Math.Round(value / cell, MidpointRounding.AwayFromZero) * cell;
		}
		#endregion

		public double DistanceTo2D(Position other)
		{
			double dx = X - other.X, dy = Y - other.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		#region Operators
		public static Position operator +(Position a, Position b)
		{
			if (a is null || b is null)
				return a is null && b is null ? null : new Position(a ?? b);
			return new Position(a.X + b.X, a.Y + b.Y);
		}

		public static Position operator -(Position a, Position b)
		{
			return a + (b is null ? null : new Position(-b.X, -b.Y));
		}

		public static Position operator *(Position a, double factor)
		{
			return new Position(a.X * factor, a.Y * factor);
		}

		public static bool operator ==(Position a, Position b)
		{
			return a is null ? b is null : a.Equals(b);
		}

		public static bool operator !=(Position a, Position b)
		{
			return !(a == b);
		}
		#endregion

		#region Equality
		/// <summary>
		/// True when both coordinates differ by at most eps (Config.POSITION_EPS when null).
		/// </summary>
		public bool AlmostSame(Position other, double? eps)
		{
			if (other is null) return false;
			if (isInvalid || other.isInvalid) return isInvalid && other.isInvalid;
			double e = eps ?? Config.POSITION_EPS;
			return Math.Abs(X - other.X) <= e && Math.Abs(Y - other.Y) <= e;
		}

		private bool isInvalid => double.IsNaN(X) || double.IsNaN(Y);

		public override bool Equals(object obj)
		{
			return AlmostSame(obj as Position, null);
		}

		/// <summary>
		/// Equality has a tolerance, so only a constant hash agrees with it.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}
		#endregion
	}
}
