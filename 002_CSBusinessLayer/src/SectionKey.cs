using System;

namespace CS.BusinessLayer
{
	/// <summary>
	/// Column (X) and row (Y) of a section in a frame's grid. The hash orders sections row by row
	/// from the bottom, left to right, as SortSectionComparer sorts them.
	/// </summary>
	public class SectionKey : IEquatable<SectionKey>
	{
		public SectionKey(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; }
		public int Y { get; }

		public bool LeftOrRightSection(int columns)
		{
			return X == 0 || X == columns - 1;
		}

		public bool TopOrBottomSection(int rows)
		{
			return Y == 0 || Y == rows - 1;
		}

		public bool Equals(SectionKey other)
		{
			return other != null && X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SectionKey);
		}

		public override int GetHashCode()
		{
			return Y * 1000 + X;
		}
	}
}
