namespace CS.Engine.Geometry
{
	public static class GeomHelper
	{
		public const double M_PI = System.Math.PI;

		/// <summary>
		/// A regular polygon of the given number of corners inscribed in a circle about the origin,
		/// counterclockwise from (radius, 0).
		/// </summary>
		public static PositionList CreateCircle(double radius, int segments)
		{
			var circle = new PositionList();
			for (int i = 0; i < segments; i++)
			{
				var point = new Position(radius, 0d);
				point.Rotate2D(2 * M_PI * i / segments);
				circle.PushBack(point);
			}
			return circle;
		}
	}
}
