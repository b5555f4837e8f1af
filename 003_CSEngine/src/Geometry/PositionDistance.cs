/*
 * Pairs a position with a distance, for ranking by PositionDistanceComparer.
 */
namespace CS.Engine.Geometry
{
	public class PositionDistance
	{
		public PositionDistance(double distance, Position position)
		{
			Distance = distance;
			Position = position;
		}

		public double Distance { get; }

		public Position Position { get; }
	}
}
