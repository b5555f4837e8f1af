/*
 * Supplies epsilon-tolerant number comparisons and an axis-aligned rectangle entity, with Y
 * growing upward from its left-bottom corner, that answers containment and overlap questions about
 * other rectangles. Every interval test goes through the Config helpers, so touching or nearly
 * equal edges are decided by DBL_EPSILON rather than exact equality. The rectangle keeps only its
 * left-bottom corner and two sizes; the other corners are derived on each read, and the Border and
 * IncreasedBorder polygons are cached until a move clears them. Most tests take an optional
 * movePosDir offset, so a planned move can be checked before it is applied. GetAdjustForMovePosDir
 * builds on these tests to search for a small correction that clears an overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CS.Engine.Geometry;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Windows;
using CS.BusinessLayer.Utility;

namespace CS.BusinessLayer
{
	public static class Config
	{
		public static readonly decimal CELL_SIZE = 5M;
		public static readonly double DBL_EPSILON = 0.00001;
		public static readonly double SECTION_DELTA = 5;
		public static readonly double MAX_ADJUSTMENT_DISTANCE = 10;

		/// <summary>
		/// Each comparison allows DBL_EPSILON of slack: IsLessOrEqual accepts x up to just under y
		/// + 0.00001, IsLess needs x to be at least 0.00001 below y, and IsEqual accepts a gap of
		/// up to 0.00001 inclusive.
		/// </summary>
		public static bool IsLessOrEqual(this double x, double y) { return y - x > -DBL_EPSILON; }
		public static bool IsLess(this double x, double y) { return y - x >= DBL_EPSILON; }
		public static bool IsEqual(this double x, double y) { return Math.Abs(x - y) <= DBL_EPSILON; }

		public static bool IsEqual(decimal x, decimal y) { return Math.Abs(x - y) <= (decimal)DBL_EPSILON; }

		/// <summary>
		/// Strict on both sides: with min 0 and max 10, a val of 0.000001 is rejected because it is
		/// not a full epsilon above min, and a val of exactly 10 is rejected too.
		/// </summary>
		public static bool isBetween(double min, double max, double val)
		{
			return IsLess(min, val) && IsLess(val, max);
		}
	}

	[DataContract]
	public class DesignEntity : DatabaseEntity
	{
		private double _sizeX = 0;
		private double _sizeY = 0;
		private Position _posLeftBottom = null;
		protected PositionList _border = null;
		private PositionList _increasedBorder = null;

		/// <summary>
		/// The chained constructor has already set the sizes, so a null position still gives an
		/// unplaced entity of the requested size.
		/// </summary>
		public DesignEntity(Position posLeftBottom, decimal sizeX, decimal sizeY) : this(sizeX, sizeY)
		{
			if (posLeftBottom == null) return;
			Position = posLeftBottom;
			SizeX = (double)sizeX;
			SizeY = (double)sizeY;
		}

		/// <summary>
		/// All radii default to zero; GetExcludeEntity reads them to pick the corner of the
		/// excluded square.
		/// </summary>
		[IgnoreDataMember, XmlIgnore]
		public virtual CornerRadius Corners { get; } = new CornerRadius(0.0);

		public DesignEntity(decimal sizeX, decimal sizeY)
		{
			SizeX = (double)sizeX;
			SizeY = (double)sizeY;
		}
		public DesignEntity() { }
		public DesignEntity(DesignEntity entity) : base(entity)
		{
			this.Position = entity.Position != null ? new Position(entity.Position) : null;
			this.SizeX = entity.SizeX;
			this.SizeY = entity.SizeY;
		}

		[IgnoreDataMember, XmlIgnore]
		public bool AssignedToSection { get; protected set; } = false;

		[DataMember, XmlAttribute]
		public double SizeX
		{
			get { return _sizeX; }
			// The SetField override marks the entity locally updated only when the value really
			// changes, but _border is dropped either way; IncreasedBorder is cleared only by
			// onSetPos.
			set { SetField(ref _sizeX, value, "SizeX"); _border = null; }
		}

		[DataMember, XmlAttribute]
		public double SizeY
		{
			get { return _sizeY; }
			set { SetField(ref _sizeY, value, "SizeY"); _border = null; }
		}


		/// <summary>
		/// The setter stores a new Position built from the value, so the entity does not hold the
		/// caller's instance; the getter goes through the virtual LeftBottom.
		/// </summary>
		[DataMember, XmlIgnore]
		public virtual Position Position
		{
			get { return LeftBottom; }
			set { _posLeftBottom = value != null ? new Position(value) : null; onSetPos(); OnPropertyChanged("Position"); }
		}

		public void SetPosition(decimal x, decimal y)
		{
			_posLeftBottom = new Position(x, y);
			onSetPos();
			OnPropertyChanged("Position");
		}

		[IgnoreDataMember, XmlIgnore]
		public virtual Position LeftBottom { get { return _posLeftBottom; } }

		/// <summary>
		/// With LB (10,20) and a size of 30×40, LeftTop is (10,60), RightTop (40,60) and
		/// RightBottom (40,20); every derived corner is null while the entity is unplaced.
		/// </summary>
		[IgnoreDataMember, XmlIgnore]
		public virtual Position LeftTop { get { return LeftBottom == null ? null : LeftBottom + new Position(0, SizeY); } }

		[IgnoreDataMember, XmlIgnore]
		public virtual Position RightTop { get { return LeftBottom == null ? null : LeftBottom + new Position(SizeX, SizeY); } }

		[IgnoreDataMember, XmlIgnore]
		public virtual Position RightBottom { get { return LeftBottom == null ? null : LeftBottom + new Position(SizeX, 0); } }


		[IgnoreDataMember, XmlIgnore]
		public virtual Position Center
		{
			// The midpoint of the diagonal; for the rectangle above this gives (25,40).
			get { return LeftBottom == null || RightTop == null ? null : (LeftBottom + RightTop) * 0.5; }
		}

		[IgnoreDataMember, XmlIgnore]
		public virtual int ExcludeSize { get; } = 0;

		[IgnoreDataMember, XmlIgnore]
		public bool IsPlaced { get { return Position != null; } }

		public void UnPlace()
		{
			_posLeftBottom = null;
			onSetPos();
			OnPropertyChanged("Position");
		}

		[IgnoreDataMember, XmlIgnore]
		public virtual PositionList Border
		{
			// Corners are listed counter-clockwise as LB, LT, RT, RB. The list is built lazily and
			// reused until a size change or onSetPos clears it.
			get { if (_border == null) _border = new PositionList(LeftBottom, LeftTop, RightTop, RightBottom); return _border; }
		}

		[IgnoreDataMember, XmlIgnore]
		public PositionList ClosedBorder
		{
			// A fresh five-point list that repeats LB at the end so the outline closes.
			get { PositionList pl = new PositionList(Border); pl.PushBack(LeftBottom); return pl; }
		}


		// при sxtion=1 рамка в точности такая же, но, как правило, нет проблемы, когда ячейка установлена на 
		// границе секции, образуя точку самопересечения
		[IgnoreDataMember, XmlIgnore]
		internal PositionList IncreasedBorder
		{
			get
			{
				// Grows the rectangle by SECTION_DELTA (5) on each side: a 10×10 entity at the
				// origin gives (-5,-5), (-5,15), (15,15), (15,-5).
				if (_increasedBorder == null)
					// при sxtion=1 рамка в точности такая же, но, как правило, нет проблемы, когда ячейка установлена на 
					// границе секции, образуя точку самопересечения
					_increasedBorder = new PositionList(
						LeftBottom + new Position(-Config.SECTION_DELTA, -Config.SECTION_DELTA),
						LeftTop + new Position(-Config.SECTION_DELTA, Config.SECTION_DELTA), 
						RightTop + new Position(Config.SECTION_DELTA, Config.SECTION_DELTA),
						RightBottom + new Position(Config.SECTION_DELTA, -Config.SECTION_DELTA)
						);
				return _increasedBorder;
			}
		}

		public virtual void AddPosition(Position directionDistance)
		{
			addPositionBase(directionDistance);
		}

		/// <summary>
		/// Requires a placed entity, because the offset is added to the existing LeftBottom through
		/// Add rather than by replacing it; the cached borders are then cleared and Position change
		/// is raised.
		/// </summary>
		internal void addPositionBase(Position directionDistance)
		{
			if( directionDistance.AlmostSame(Position.Zero, null) ) return; // не будем дергать LB по пустякам (чтобы не устанавливалась ячейка, например, если точно перед ней).
			LeftBottom.Add(directionDistance);
			onSetPos();
			OnPropertyChanged("Position");
		}

		protected virtual void onSetPos()
		{
			// Both cached polygons depend on the corners, so any override must still clear them,
			// or Border and IncreasedBorder keep the old corners.
			_border = _increasedBorder = null;
		}

		/// <summary>
		/// Returns an extra offset to add to movePosDir so that other, moved, no longer overlaps
		/// this, or null when there is no overlap to begin with or no correction of at most
		/// MAX_ADJUSTMENT_DISTANCE works.
		/// </summary>
		internal Position GetAdjustForMovePosDir(DesignEntity other, Position movePosDir)
		{
			if( !SolidContainsOrIntersected(other, movePosDir) ) // не пересекаются
				return null;

			PositionList otherBorder = new PositionList(other.Border);
			otherBorder.AddPosition(movePosDir);
			List<PositionDistance> positions = new List<PositionDistance>();

			// Each corner of the moved other that lies inside this is paired with the nearest
			// point on each of this rectangle's edges. For a corner at (9,5) inside a 10×10 square
			// at the origin, the candidates are (1,0), (0,-5), (0,5) and (-9,0), at distances 1,
			// 5, 5 and 9.
			for (int i = 0; i < otherBorder.Count; i++)
			{
				if (SolidContainsInside(otherBorder[i]))
				{
					for (int k = 0; k < Border.Count; k++)
					{
						PositionList line = new PositionList(Border[k], Border[(k + 1) % Border.Count]);

						// Line : this
						double nearestAlpha = line.NearestOffsetToPoint2D(otherBorder[i], true);
						Position corner = line.PositionAtOffset2D(nearestAlpha, 0);

						// Adjustment position
						if (corner != Position.INVALID)
						{
							Position adjustmentMovePosDir = corner - otherBorder[i];
							if (adjustmentMovePosDir != Position.INVALID)
							{
								double distance = corner.DistanceTo2D(otherBorder[i]);
								positions.Add(new PositionDistance(distance, adjustmentMovePosDir));
							}
						}
					}
				}
			}

			// Ascending sorting by distance
			positions.Sort(PositionDistanceComparer.Instance);

			Position incrementedAdjustmentPos = new Position(Position.Zero);
			foreach (var item in positions)
			{
				// The list is sorted by distance, so the first candidate beyond 10 means that none
				// of the remaining ones qualifies either.
				if (item.Distance > Config.MAX_ADJUSTMENT_DISTANCE)
					return null;

				// A single candidate is tried on its own first; if it fails, it is added to the
				// running sum, so pushes out of two edges, such as one along X and one along Y,
				// can combine.
				if (!AreSolidIntersected(this, other, movePosDir + item.Position))
					return item.Position;

				incrementedAdjustmentPos += item.Position;

				if (!AreSolidIntersected(this, other, movePosDir + incrementedAdjustmentPos))
					return incrementedAdjustmentPos;
			}

			return null;
		}

		private void calcAdjustmentPos(Position otherPos, DesignEntity other, Position movePosDir,
			ref double minDistance, ref Position adjustmentMovePosDir)
		{
			for (int k = 0; k < Border.Count; k++)
			{
				PositionList line = new PositionList(Border[k], Border[(k + 1) % Border.Count]);

				// Line : this
				double nearestAlpha = line.NearestOffsetToPoint2D(otherPos, true);
				Position corner = line.PositionAtOffset2D(nearestAlpha, 0);

				Position adjustmentMovePosDirTemp = corner - otherPos;
				if (!SolidContainsOrIntersected(other, movePosDir + adjustmentMovePosDirTemp))
				{
					double distance = corner.DistanceTo2D(otherPos);
					if (distance < minDistance)
					{
						minDistance = distance;
						adjustmentMovePosDir = adjustmentMovePosDirTemp;
					}
				}
			}
		}

		internal Position GetAbsolutePos(Position relativePos)
		{
			return LeftBottom + relativePos;
		}

		/// <summary>
		/// Uses exact comparisons with no epsilon. leftTop must carry the larger Y, because a
		/// corner's Y must lie between rightBottom.Y and leftTop.Y.
		/// </summary>
		public bool IsContainingInRect(Position leftTop, Position rightBottom)
		{
			if (Border == null) return false;
			for (int i = 0; i < Border.Count; i++)
			{
				Position cur = Border[i];
				if (!(leftTop.X <= cur.X && cur.X <= rightBottom.X && rightBottom.Y <= cur.Y && cur.Y <= leftTop.Y)) return false;
			}
			return true;
		}

		public virtual bool SolidContainsInside(Position pos)
		{
			return Border.Around(pos) == AROUND_TYPE.INSIDE;
		}

		public bool ContainsOutside(Position pos)
		{
			return Border.Around(pos) == AROUND_TYPE.OUTSIDE;
		}

		/// <summary>
		/// containsType is a bit mask over AROUND_TYPE values; a single matching bit on any of
		/// other's corners, shifted by movePosDir, is enough.
		/// </summary>
		internal bool ContainsAnyCorner(int containsType, DesignEntity other, Position movePosDir)
		{
			PositionList ctnrBorder = other.Border;
			PositionList contBorder = this.Border;
			for (int i = 0; i < ctnrBorder.Count; i++)
				if (((int)contBorder.Around(ctnrBorder[i] + movePosDir) & containsType) != 0)
					return true;

			return false;
		}

		/// <summary>
		/// Every corner of other must match at least one bit of the mask.
		/// </summary>
		internal bool ContainsAllCorners(int containsType, DesignEntity other, Position movePosDir)
		{
			PositionList ctnrBorder = other.Border;
			PositionList contBorder = this.Border;
			for (int i = 0; i < ctnrBorder.Count; i++)
				if (((int)contBorder.Around(ctnrBorder[i] + movePosDir) & containsType) == 0)
					return false;

			return true;
		}

		/// <summary>
		/// Same test against IncreasedBorder, so corners up to SECTION_DELTA outside the edges
		/// still count.
		/// </summary>
		internal bool IncreasedContainsAllCorners(int containsType, DesignEntity other, Position movePosDir)
		{
			PositionList ctnrBorder = other.Border;
			PositionList contBorder = this.IncreasedBorder;
			for (int i = 0; i < ctnrBorder.Count; i++)
				if (((int)contBorder.Around(ctnrBorder[i] + movePosDir) & containsType) == 0)
					return false;

			return true;
		}

		/// <summary>
		/// Overlap of two rectangles given as left-top and right-bottom pairs, with the second
		/// shifted by MovPosDir: the left is the larger left X and the bottom is the larger bottom
		/// Y. When the rectangles do not overlap, the width or height comes out negative.
		/// </summary>
		public static DesignEntity GetIntersectEntity(Position leftTop1, Position rightBottom1, Position leftTop2, Position rightTBottom2, Position MovPosDir)
		{
			leftTop2 += MovPosDir;
			rightTBottom2 += MovPosDir;

			double commonLeftTopX = Math.Max(leftTop1.X, leftTop2.X);
			double commonRightTopY = Math.Max(rightBottom1.Y, rightTBottom2.Y);

			double commonRightTopX = Math.Min(rightBottom1.X, rightTBottom2.X);
			double commonLeftTopY = Math.Min(leftTop1.Y, leftTop2.Y);

			double commonWitdh = commonRightTopX - commonLeftTopX;
			double commonHeight = commonLeftTopY - commonRightTopY;

			return new DesignEntity(new Position(commonLeftTopX, commonRightTopY), (decimal)commonWitdh, (decimal)commonHeight);
		}

		/// <summary>
		/// Order of the two corners does not matter, because the segment tests normalise with Min
		/// and Max.
		/// </summary>
		public static bool AreSolidIntersected(DesignEntity entity1, Position leftTop, Position rightBottom, Position movePosDir)
		{
			Position movPosDirRev = movePosDir != null ? (Position.Zero - movePosDir) : Position.Zero;
			Position leftTopRev = leftTop + movPosDirRev;
			Position rightBottomRev = rightBottom + movPosDirRev;

			if (entity1.SolidContainsOrIntersected(leftTop, rightBottom, movePosDir))
			{
				// An overlap always counts when ExcludeSize is zero; otherwise it is ignored if
				// the shared area lies entirely inside the excluded corner square.
				if (entity1.ExcludeSize == 0)
					return true;

				DesignEntity intersectEntity = DesignEntity.GetIntersectEntity(entity1.LeftTop, entity1.RightBottom, leftTop, rightBottom, movePosDir);
				DesignEntity exclude = GetExcludeEntity(entity1);
				return !exclude.SolidContains(intersectEntity.LeftBottom, intersectEntity.RightTop, Position.Zero);
			}

			// With no overlap at movePosDir, the rectangle shifted by the opposite offset is also
			// checked against entity1.
			return
				areSegmentsIntersected(leftTopRev.X, rightBottomRev.X, entity1.LeftBottom.X, entity1.RightBottom.X) &&
				areSegmentsIntersected(leftTopRev.Y, rightBottomRev.Y, entity1.LeftBottom.Y, entity1.LeftTop.Y);
		}

		/// <summary>
		/// Both directions are asked, so the virtual SolidContainsOrIntersected of either entity's
		/// type can report the overlap.
		/// </summary>
		public static bool AreSolidIntersected(DesignEntity entity1, DesignEntity entity2, Position movePosDir = null)
		{
			Position movPosDirRev = movePosDir != null ? (Position.Zero - movePosDir) : null;
			return entity1.SolidContainsOrIntersected(entity2, movePosDir) || entity2.SolidContainsOrIntersected(entity1, movPosDirRev);
		}

		/// <summary>
		/// The square is placed at the corner diagonally opposite the first nonzero radius, checked
		/// in the order TopLeft, TopRight, BottomRight. For a 20×20 entity at the origin with
		/// ExcludeSize 5 and a TopLeft radius, it is the 5×5 square at (15,0).
		/// </summary>
		public static DesignEntity GetExcludeEntity(DesignEntity entity)
		{
			CornerRadius corners = entity.Corners;
			int size = entity.ExcludeSize;
			if (corners.TopLeft != 0)
				return new DesignEntity(
					new Position(
						(decimal)(entity.RightBottom.X - size),
						(decimal)entity.Position.Y), size, size);

			if (corners.TopRight != 0)
				return new DesignEntity(
					new Position(
						(decimal)entity.Position.X,
						(decimal)entity.Position.Y), size, size);

			if (corners.BottomRight != 0)
				return new DesignEntity(
					new Position(
						(decimal)entity.Position.X,
						(decimal)entity.LeftTop.Y - size), size, size);

			return new DesignEntity(
				new Position(
					(decimal)(entity.RightTop.X - size),
					(decimal)entity.RightTop.Y - size), size, size);
		}

		/// <summary>
		/// Returns false for the entity itself or when either one is unplaced.
		/// </summary>
		internal bool SolidContains(DesignEntity entity, Position movePosDir = null, bool useIncreasedSolid = false)
		{
			if (this == entity || !entity.IsPlaced || !this.IsPlaced)
				return false;

			return SolidContains(entity.LeftBottom, entity.RightTop, movePosDir, useIncreasedSolid);
		}

		internal bool SolidContains(Position leftBottom, Position rightTop, Position movePosDir = null, bool useIncreasedSolid = false)
		{
			Position movePosDirRev = movePosDir != null ? movePosDir : Position.Zero;
			Position leftBottomRev = leftBottom + movePosDirRev;
			Position rightTopRev = rightTop + movePosDirRev;

			// useIncreasedSolid grows this rectangle by CELL_SIZE (5) on every side before
			// testing.
			Position ExtraDiff = useIncreasedSolid ? new Position(Config.CELL_SIZE, Config.CELL_SIZE) : Position.Zero;
			Position LB1 = LeftBottom - ExtraDiff;
			Position RT1 = RightTop + ExtraDiff;

			bool result =
				   isSegmentInside(LB1.X, RT1.X, leftBottomRev.X, rightTopRev.X)
				&& isSegmentInside(LB1.Y, RT1.Y, leftBottomRev.Y, rightTopRev.Y);
			return result;
		}

		/// <summary>
		/// Each end of the inner segment must be strictly inside the outer one or match the outer
		/// end on the same side. With outer [0,10], inner [0,10] passes by equality, while inner
		/// [-0.001,5] fails.
		/// </summary>
		private bool isSegmentInside(double x11, double x12, double x21, double x22)
		{
			double xmin1 = Math.Min(x11, x12);
			double xmax1 = Math.Max(x11, x12);

			double xmin2 = Math.Min(x21, x22);
			double xmax2 = Math.Max(x21, x22);

			bool result = 
				   (Config.isBetween(xmin1, xmax1, xmin2) || Config.IsEqual(xmin1, xmin2))
				&& (Config.isBetween(xmin1, xmax1, xmax2) || Config.IsEqual(xmax1, xmax2));
			return result;
		}

		public virtual bool SolidContainsOrIntersected(DesignEntity entity, Position movePosDir = null)
		{
			if (this == entity || !entity.IsPlaced || !this.IsPlaced)
				return false;

			return SolidContainsOrIntersected(entity.LeftBottom, entity.RightTop, movePosDir);
		}

		/// <summary>
		/// The other rectangle is shifted by movePosDir, and then both axes must overlap.
		/// </summary>
		public virtual bool SolidContainsOrIntersected(Position leftBottom, Position rightTop, Position movePosDir = null)
		{
			var leftBottomRev = leftBottom + movePosDir;
			var rightTopRev = rightTop + movePosDir;

			// Ensure that ContainsOrIntersected returns true if two cells intersect
			// or are at the same position
			return
				areSegmentsIntersected(LeftBottom.X, RightBottom.X, leftBottomRev.X, rightTopRev.X) && 
				areSegmentsIntersected(LeftBottom.Y, LeftTop.Y, leftBottomRev.Y, rightTopRev.Y);
		}

		/// <summary>
		/// Takes left-bottom and right-top pairs. For (0,0)-(10,10) and (5,3)-(20,8) the result is
		/// LB (5,3) with size 5×5.
		/// </summary>
		public static DesignEntity GetIntersectEntityLB(Position leftBottom1, Position rightTop1, Position leftbottom2, Position rightTop2)
		{
			double commonLeftTopX = Math.Max(leftBottom1.X, leftbottom2.X);
			double commonRightTopY = Math.Min(rightTop1.Y, rightTop2.Y);

			double commonRightTopX = Math.Min(rightTop1.X, rightTop2.X);
			double commonLeftTopY = Math.Max(leftBottom1.Y, leftbottom2.Y);

			double commonWitdh = commonRightTopX - commonLeftTopX;
			double commonHeight = commonRightTopY - commonLeftTopY;

			return new DesignEntity(new Position(commonLeftTopX, commonLeftTopY), (decimal)commonWitdh, (decimal)commonHeight);
		}

		/// <summary>
		/// True when any endpoint lies strictly inside the other segment, or when both ends
		/// coincide. Segments that only touch, such as [0,10] and [10,20], do not count, so cells
		/// that share an edge are not treated as intersecting.
		/// </summary>
		private static bool areSegmentsIntersected(double x11, double x12, double x21, double x22)
		{
			double xmin1 = Math.Min(x11, x12);
			double xmax1 = Math.Max(x11, x12);

			double xmin2 = Math.Min(x21, x22);
			double xmax2 = Math.Max(x21, x22);

			// Ensure that ContainsOrIntersected returns true if two cells intersect
			// or are at the same position
			bool result =
				Config.isBetween(xmin1, xmax1, xmin2) ||
				Config.isBetween(xmin1, xmax1, xmax2) ||
				Config.isBetween(xmin2, xmax2, xmin1) ||
				Config.isBetween(xmin2, xmax2, xmax1) ||
				(Config.IsEqual(xmin1, xmin2) && Config.IsEqual(xmax1, xmax2));

			return result;
		}

		private double addPosEps(double value)
		{
			return value + Engine.Config.POSITION_EPS;
		}

		private double subPosEps(double value)
		{
			return value - Engine.Config.POSITION_EPS;
		}
	}
}
