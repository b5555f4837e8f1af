/*
 * Counts full-width grid levels (the returned plate count) across the sections holding a transit's
 * modules and blocks, and sets IsCorrectPlates. Calculate resets the shared state, then sends each
 * module and block through calculate. That step seeds a section's levels the first time the
 * section is met and hands the entity to applyEntity, which adds width at the entity's top level
 * or drops levels. Calculate then checks each level's width and, for non-round templates, compares
 * total entity area with the section grid area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;
using MoreLinq;

namespace CS.BusinessLayer.Model
{
	public class AnchorPlatesCalc
	{
		/// <summary>
		/// Sections already seeded; checked with ==, so each section's levels are added once per
		/// Calculate.
		/// </summary>
		IList<Section> _sections = new List<Section>();

		/// <summary>
		/// Filled width per level, keyed by section left X and level Y; the comparer orders by X
		/// then Y and treats values within Config tolerance as one key.
		/// </summary>
		IDictionary<LevelKey, int> _levelSizes = new SortedDictionary<LevelKey, int> (new LevelComparer());
		/// <summary>
		/// Levels where a 30-wide entity's top lands exactly on the grid.
		/// </summary>
		IList<LevelKey> _levelsOn30Modules = new List<LevelKey>();
		/// <summary>
		/// Levels crossed, not ended, by a 90-wide entity.
		/// </summary>
		IList<LevelKey> _levelsIntersects90Modules = new List<LevelKey>();

		Transit _transit;

		public AnchorPlatesCalc (Transit transit)
		{
			_transit = transit;
		}

		public int Calculate ()
		{
			// Cleared so repeated calls start fresh, with every section's levels added again.
			_sections.Clear ();
			_levelSizes.Clear ();
			_levelsOn30Modules.Clear();
			_levelsIntersects90Modules.Clear();

			_transit.Modules.ForEach (x => calculate (x));
			_transit.Blocks.ForEach (x => calculate (x));

			// Starts true; any rejected level or area mismatch below clears it.
			IsCorrectPlates = true;
			int plateCount = 0;
			int sectionWidth = (int)_transit.Template.SectionTemplate.Width;
			foreach (var p in _levelSizes)
			{
				int levelSize = p.Value;
				// Zero means nothing ended flush there, so the level neither counts nor fails.
				if (levelSize != 0)
				{
					if (levelSize == sectionWidth)
					{
						plateCount++; 
					}
					else if (sectionWidth != 120 || 
                            levelSize != 30 || !_levelsIntersects90Modules.Contains(p.Key) || !_levelsOn30Modules.Contains(p.Key)) {
						// Any other partial width fails, except 30 in a 120-wide section at a
						// level where a 30-wide entity ends and a 90-wide entity crosses.
						IsCorrectPlates = false;
                    }
				}
			}

			if (IsCorrectPlates && !_transit.Template.IsRound)
			{
				int actualSquare = (int)_transit.Template.SectionTemplate.Height * _transit.Columns * sectionWidth * _transit.Rows;
				// Sums every module and block in the transit, with no IsPlaced check.
				int expectedSquare = 0;
                foreach (var module in _transit.Modules) {
                    expectedSquare += squareCalculate (module);
				}
				foreach (var block in _transit.Blocks) {
                    expectedSquare += squareCalculate (block);
				}

				if (actualSquare != expectedSquare)
				{
					IsCorrectPlates = false;
				}
			}

			return plateCount;
		}

		public bool IsCorrectPlates {
			get;
			private set;
		}

		/// <summary>
		/// For example, 30 by 60 with ExcludeSize 10 gives 1800 - 100 = 1700.
		/// </summary>
		int squareCalculate(DesignEntity entity) {
            if (entity.ExcludeSize != 0) {
                return (int)entity.SizeX * (int)entity.SizeY - entity.ExcludeSize * entity.ExcludeSize;
            } else {
                return (int)entity.SizeX * (int)entity.SizeY;
            }
        }

		internal void calculate(DesignEntity entity)
		{
			if (!entity.IsPlaced)
			{
			    return;
			}

			Section section = _transit.GetContainingSection(entity, Position.Zero, false);
			if (section == null)
			{
			    return;
			}

			if (_sections.FirstOrDefault(x => x == section) == null)
			{
				initSectionLevels(section);
			}

			applyEntity(entity, section);
		}

		private void initSectionLevels(Section section)
		{
			// The bottom edge gets no key, and the loop stops before the top edge, so only inner
			// levels exist.
			decimal stepSize = (decimal)section.LeftBottom.Y + Config.CELL_SIZE;
			
			while (stepSize < (decimal)section.LeftTop.Y)
			{
				LevelKey levelKey = new LevelKey((decimal)section.LeftBottom.X, stepSize);

				_levelSizes.Add(levelKey, 0);

				stepSize +=Config.CELL_SIZE;
			}

			_sections.Add(section);
		}

		private void applyEntity(DesignEntity m, Section section)
		{
			// Snaps the entity bottom down to the cell grid; POSITION_EPS keeps 2.9999 cells from
			// flooring to 2.
			decimal curLevel = (decimal)section.LeftBottom.Y + (decimal)Math.Floor((m.LeftBottom.Y - section.LeftBottom.Y) / (int)Config.CELL_SIZE + Engine.Config.POSITION_EPS) * Config.CELL_SIZE;
			decimal topLevel = curLevel + (decimal)m.SizeY;
			
			for (decimal level = curLevel + Config.CELL_SIZE; level < topLevel; level += Config.CELL_SIZE)
			{
				LevelKey levelKey = new LevelKey((decimal)section.LeftBottom.X, level);
				if (_levelSizes.ContainsKey(levelKey))
				{
					Module mod = m as Module;
					// Rounded-corner modules and blocks cut through the level, so it can hold no
					// plate.
					if ((mod != null && mod.RoundingCorners != 0) || m is Block)
					{
						_levelSizes.Remove(levelKey);
					}
				}

				if ((int) m.SizeX == 90)
				{
					_levelsIntersects90Modules.Add(levelKey);
				}
			}

			LevelKey topLevelKey = new LevelKey((decimal)section.LeftBottom.X, topLevel);
			// No key means the top is the section edge or the level was already dropped.
			if (!_levelSizes.ContainsKey (topLevelKey)) {
				return;
			}

			if (Config.IsEqual ((double)topLevel, m.LeftTop.Y)) {
				_levelSizes[topLevelKey] += (int)m.SizeX - m.ExcludeSize;
				if ((int)m.SizeX == 30)
				{
					_levelsOn30Modules.Add(topLevelKey);
				}
			}
			else {
				// A top off the grid drops the level, so later entities cannot fill it.
				_levelSizes.Remove (topLevelKey);
			}
		}

		internal class LevelKey
		{
			internal decimal x;
			internal decimal y;

			internal LevelKey(decimal x, decimal y)
			{
				this.x = x;
				this.y = y;
			}

			public override bool Equals(object obj)
			{
                var that = obj as LevelKey;

				if (that == null)
				{
					return false;
				}

				// Tolerant equality lets List.Contains match keys built from slightly different
				// decimals.
				return Config.IsEqual(x, that.x) && Config.IsEqual(y, that.y);
			}

			public override int GetHashCode()
			{
				return x.GetHashCode() + y.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format ("x: {0}, y: {1}", x, y);
			}
		}

		internal class LevelComparer : IComparer<LevelKey>
		{
			public int Compare(LevelKey l1, LevelKey l2)
			{
				if (!Config.IsEqual(l1.x, l2.x))
				{
					return l1.x.CompareTo(l2.x);
				}

                return Config.IsEqual(l1.y, l2.y) ? 0 : l1.y.CompareTo(l2.y);
            }
		}
	}
}
