namespace CS.Engine.Geometry
{
	/// <summary>
	/// An axis-aligned rectangle given by its left bottom corner and sizes.
	/// </summary>
	public class DblRectangle
	{
		public DblRectangle(Position leftBottom, double sizeX, double sizeY)
		{
			LeftBottom = leftBottom;
			SizeX = sizeX;
			SizeY = sizeY;
		}

		public Position LeftBottom { get; }

		public double SizeX { get; }

		public double SizeY { get; }

		public Position LeftTop => LeftBottom + new Position(0d, SizeY);
	}
}
