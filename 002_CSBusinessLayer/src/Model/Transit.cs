/*
 * Models one cable transit: a frame built from a template as a grid of sections, plus the cables
 * routed through it, the modules that seal those cables and the securing blocks in each section.
 * SetFrame and setGrid rebuild the sections, margins, size and required blocks and corner modules
 * whenever the template, grid or flange changes, then drop or unplace modules that no longer fit.
 * Cables are shared with the owning Project: adding, removing or renaming them keeps
 * Project.Cables in step, and each cable is sealed by at most one module found through
 * FindSealingModule. Placement checks (GetContainingSection, IsIntersectWithFillings,
 * CheckPosCorrect) and the drag-and-drop helpers test positions against the sections, modules and
 * blocks. Specification names, hole layouts, space reserve and packing checks are all derived on
 * demand from the current template, grid and margins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using MoreLinq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;
using CS.Engine.Geometry;
using CS.Engine;
using CS.Engine.Serialization;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Utility;
using NLog;

namespace CS.BusinessLayer.Model
{
	/// <summary>
	/// Persistent design entity for one transit; most setters call SetLocallyUpdatedState only when
	/// the value really changes, so assigning an equal value does not mark the transit as modified.
	/// </summary>
	[Serializable]
	[DataContract]
	[Table("Transits")]
	[XmlRoot]
	public class Transit : DesignEntity
	{
		private static Logger _log = LogManager.GetCurrentClassLogger();

		public static readonly decimal SEALING_GREASE_WEIGHT = 0.054m;
		public static readonly decimal SEALING_STRIP_WEIGHT = 0.054m;
		[IgnoreDataMember]
		[XmlIgnore]
		public static readonly decimal DEFAULT_RVO_DEPTH = 80.0m;

		/// <summary>
		/// Parameterless constructor for serializers; it leaves Project, Template and Margin unset,
		/// so frame-dependent members need a later SetFrame or UpdateTemplates call before use.
		/// </summary>
		public Transit()
			: base()
		{
		}

		/// <summary>
		/// Builds a 1x1 transit on the project's first frame template, using that template's own
		/// left and bottom margins as the flange.
		/// </summary>
		public Transit(Project project)
			: this(project, project.Templates.FrameTemplates[0], 1, 1, project.Templates.FrameTemplates[0].Margin.Left, project.Templates.FrameTemplates[0].Margin.Bottom)
		{
		}

		/// <summary>
		/// Main constructor: the transit takes a unique name from the project and the default RVO
		/// depth, then SetFrame builds the grid and its required blocks.
		/// </summary>
		public Transit(Project project, FrameTemplate template, Int32 rows, Int32 columns, Decimal xMargin, Decimal yMargin)
			: base()
		{
			Project = project;
			Name = Project.UniqueTransitName;
			this.DepthRVO = DEFAULT_RVO_DEPTH;
			// Template is still null here, so the first comparison in SetFrame fails before
			// Margin, which is also still null, is read.
			SetFrame(template, rows, columns, xMargin, yMargin);
		}

		/// <summary>
		/// Copy constructor: after copyDataFrom rebuilds an empty frame, the source's blocks and
		/// modules are added back as new Block and Module copies; cables are not copied here.
		/// </summary>
		public Transit(Project project, Transit transit)
			: base(transit)
		{
			Project = project;
			copyDataFrom(transit);
			transit.Blocks.ForEach(x => Blocks.Add(new Block(x)));
			transit.Modules.ForEach(x => Modules.Add(new Module(x)));
		}

		/// <summary>
		/// Ignores anything that is not a Transit; the transit's own data is copied before the base
		/// class copies its part.
		/// </summary>
		protected override void CopyFrom(DatabaseEntity other)
		{
			var o = other as Transit;
			if (o == null)
				return;
			copyDataFrom(o);
			base.CopyFrom(other);
		}

		/// <summary>
		/// Copies scalar settings, gives the copy its own Margin instance, then empties cables,
		/// modules and blocks and rebuilds the frame with addblocks false, so no default blocks are
		/// created for the copied content to clash with. If the template, grid and margins already
		/// match, SetFrame returns at once and the collections just stay empty.
		/// </summary>
		private void copyDataFrom(Transit transit)
		{
			Name = string.Copy(transit.Name);
			Assembly = transit.Assembly;
			FrameMaterial = transit.FrameMaterial;
			RVOMaterial = transit.RVOMaterial;
			DepthRVO = transit.DepthRVO;
			BlocksMaterial = transit.BlocksMaterial;
			AnchorsMaterial = transit.AnchorsMaterial;
			IsFlangeHoles = transit.IsFlangeHoles;
			Margin = new Margin(transit.Margin);
			// Cables and modules are cleared before SetFrame so that the frame rebuild does not
			// work on stale content. The cables stay in the project.
			Cables.ForEach(x => x.PropertyChanged -= onCableChanged);
			Cables.Clear();
			Modules.Clear();
			Blocks.Clear();
			SetFrame(transit.Template, transit.Rows, transit.Columns, transit.Margin.Left, transit.Margin.Bottom, false);
		}

		/// <summary>
		/// Runs only when the database version wins a conflict and DbCopy is a Transit; its cables,
		/// modules and blocks are added as the same instances, not copies, then every cable
		/// resolves its own conflict and the reserve and packing flags are re-raised.
		/// </summary>
		protected override void AfterResolve(Boolean fUseDbVersion)
		{
			if (!fUseDbVersion || DbCopy == null)
				return;
			var t = DbCopy as Transit;
			if (t == null)
				return;
			// Cables are re-added without setting the locally-modified state, so taking the
			// database copy does not mark the transit as changed. They are the project's own
			// (the copy is linked to it), and keep their state.
			t.Cables.ForEach(x => AddCable(x, null, false));
			t.Modules.ForEach(x => Modules.Add(x));
			t.Blocks.ForEach(x => Blocks.Add(x));
			Cables.ForEach(x => x.ResolveConflict(fUseDbVersion));
			NotifySpaceReserveChanged();
		}

		#region DataBase Locks
		/// <summary>
		/// Database locks are turned off for transits.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public override Boolean UseDbLocks { get { return false; } }
		#endregion

		#region Design Entity

		#region Required Strip

		/// <summary>
		/// требуемое количество даншита длиной 10 см (округляется вверх и если 30,1 то 4 отрезка, считая допуск)
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Int32 RequiedStripLength10Sm
		{
			// The perimeter of a rectangle is 2 x (RealWidth + RealHeight); for other templates
			// RealHeight x 2 x pi is used. The result is divided by 100 and rounded up, e.g.
			// RealWidth 300 and RealHeight 200 give 1000 and 10 pieces, while 1001 gives 11.
			get
			{
				var length = Template.IsRectangle
					? (Double)(RealWidth + RealHeight) * 2
					: (Double)RealHeight * Math.PI * 2;
				return (Int32)Math.Ceiling(length / 100.0);
			}
		}

		#endregion

		/// <summary>
		/// Back link to Project
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Project Project { get; set; }

		/// <summary>
		/// Conditional entry "Design assembly method" from the table (type "assembly method"), selected in the design file
		/// </summary>
		[DataMember]
		[XmlElement]
		public Assembly Assembly
		{
			get { return assembly; }
			set
			{
				// Equals also handles null on either side, so clearing an already null assembly
				// does nothing.
				if (Equals(assembly, value))
					return;
				assembly = value;
				SetLocallyUpdatedState();
			}
		}
		/// <summary>
		/// ”глубление RVO
		/// </summary>
		private Decimal _depthRVO;

		/// <summary>
		/// ”глубление RVO
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public Decimal DepthRVO 
		{ 
			get { return _depthRVO; }
			set
			{
				// Same-value assignments return early so they do not flag the transit as changed.
				if (_depthRVO == value)
					return;
				_depthRVO = value;
				SetLocallyUpdatedState();
			}
		}

		/// <summary>
		/// заполнено ли значенее DepthRVO
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Boolean IsCustomRVODepth { get { return DepthRVO != DEFAULT_RVO_DEPTH; } }

		/// <summary>
		/// Static form of IsCustomRVODepth, for checking a depth before it is assigned.
		/// </summary>
		public static Boolean GetIsCustomRVODepth(Decimal depth)
		{
			return depth != DEFAULT_RVO_DEPTH;
		}

		/// <summary>
		/// Accepts depths from 40 to 300 inclusive; the default of 80 passes.
		/// </summary>
		public static Boolean IsCorrectDepthRVO(decimal value)
		{
			return 40.0m <= value && value <= 300.0m;
		}


		/// <summary>
		/// Flanges of at least 20 on both left and bottom suit any assembly method; a narrower
		/// flange is accepted only when the method needs no strip.
		/// </summary>
		public Boolean IsCorrectAssemblyForFlange(AssemblyMethod method)
		{
			Boolean b = Margin.Left >= 20.0m && Margin.Bottom >= 20.0m;
			return b ? true : !method.IsStripRequried;
		}

		/// <summary>
		/// Round templates, and assemblies whose first side needs no strip, accept any flange;
		/// otherwise both margins must be at least 40, so 30 by 50 is rejected.
		/// </summary>
		public Boolean IsCorrectFlangeForAssembly(Decimal xMargin, Decimal yMargin)
		{
			if (Template.IsRound)
				return true;
			if (Assembly == null || !Assembly.FirstSide.IsStripRequried)
				return true;

			return xMargin >= 40.0m && yMargin >= 40.0m;
		}
		
		/// <summary>
		/// ¬ычисл¤ет коэффициент чуствительный к типу сборки
		/// ¬озвращает 2 в случае сдвоенной сборки, не зависимо от того заполнен ли тип сборки
		/// ¬ остальных случа¤х возвращает 1
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Int32 AssemblyCoeff 
		{
			get
			{
				// A null assembly counts as not duplicated and gives 1.
				return Assembly != null && Assembly.IsDuplication ? 2 : 1;
			}
		}

		/// <summary>
		/// »нденкису смазки
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Int32 GreaseNo 
		{
			get 
			{
				// A round frame takes one grease unit; a rectangular one takes one per section
				// times AssemblyCoeff, so a 2x3 grid with a duplicated assembly needs 12.
				if (Template.IsRound)
					return 1;
				return Sections.Count * AssemblyCoeff; 
			} 
		}

		private Assembly assembly;

		/// <summary>
		/// Backing field for Template; UpdateTemplates writes it directly so that swapping in an
		/// equal template instance does not mark the transit as modified.
		/// </summary>
		FrameTemplate _template;

		/// <summary>
		/// Conditional entry "Material of the frame" from the table (type "Materials"), selected in the design file
		/// </summary>
		[DataMember]
		[XmlElement]
		public Material FrameMaterial
		{
			get { return frameMaterial; }
			set
			{
				if (Equals(frameMaterial, value))
					return;
				frameMaterial = value;
				SetLocallyUpdatedState();
			}
		}
		/// <summary>
		/// Material fields are internal so other business-layer code can set them without the
		/// change tracking in the property setters.
		/// </summary>
		internal Material frameMaterial;

		/// <summary>
		/// Conditional entry "Material of anchor device" from the table (type "Materials"), selected in the design file
		/// </summary>
		[DataMember]
		[XmlElement]
		public Material AnchorsMaterial
		{
			get { return anchorsMaterial; }
			set
			{
				if (Equals(anchorsMaterial, value))
					return;
				anchorsMaterial = value;
				SetLocallyUpdatedState();
			}
		}
		internal Material anchorsMaterial;

		/// <summary>
		/// Conditional entry "The material of securing pad" from the table (type "Materials"), selected in the design file
		/// </summary>
		[DataMember]
		[XmlElement]
		public Material BlocksMaterial
		{
			get { return blocksMaterial; }
			set
			{
				if (Equals(blocksMaterial, value))
					return;
				blocksMaterial = value;
				SetLocallyUpdatedState();
			}
		}
		internal Material blocksMaterial;

		/// <summary>
		/// Conditional specification "The material of RVO" from the table (type "Materials"), selected in the design file
		/// </summary>
		[DataMember]
		[XmlElement]
		public Material RVOMaterial
		{
			get { return rvoMaterial; }
			set
			{
				if (Equals(rvoMaterial, value))
					return;
				rvoMaterial = value;
				SetLocallyUpdatedState();
			}
		}
		internal Material rvoMaterial;

		/// <summary>
		/// Round frames are chosen by cable diameter instead. For other frame types each candidate
		/// template is sized by an AutoFill trial on cloned sealing modules, and the template with
		/// the smallest area wins; strict less-than keeps the first one on a tie. The frame is then
		/// set to that template and grid, and a real AutoFill places the modules.
		/// </summary>
		public void AutoFit(FrameTemplate.TypeFrame typeFrame, FrameTemplate.FrameSubType frameSubType = FrameTemplate.FrameSubType.NotRounded)
		{
			var minArea = Int32.MaxValue;
			FrameTemplate minTemplate = null;

			if (typeFrame == FrameTemplate.TypeFrame.Round)
			{
				setAppropriateRoundFrame();
				return;
			}

			var templates = Project.Templates.GetFrameTemplates(typeFrame, frameSubType);
			Int32 rows = 1, columns = 1;
			Int32 minRows = 1, minColumns = 1;
			foreach (var t in templates)
			{
				// ModulesToSealClone gives each trial its own copies, so CalcSections cannot
				// disturb the transit's real modules.
				var f = new AutoFill(t, ModulesToSealClone, Project.Templates);
				var area = f.CalcSections(Project, out rows, out columns);
				if (area < minArea)
				{
					minArea = area;
					minTemplate = t;
					minRows = rows;
					minColumns = columns;
				}
			}
			SetFrame(minTemplate, minRows, minColumns, minTemplate.Margin.Left, minTemplate.Margin.Bottom);
			var fill = new AutoFill(this);
			fill.Execute(Project.UseTypeModule);
		}

		/// <summary>
		/// Does nothing without cables; otherwise the first cable's diameter selects round
		/// templates, and the first match is used as a 1x1 frame.
		/// </summary>
		private void setAppropriateRoundFrame()
		{
			if (Cables.Count == 0)
				return;
			var templates = Project.Templates.GetFrameTemplates(FrameTemplate.TypeFrame.Round, FrameTemplate.FrameSubType.NotRounded, Cables[0].Diameter);
			if (templates.Count > 0)
				SetFrame(templates[0], 1, 1, templates[0].Margin.Left, Margin.Top);
		}

		/// <summary>
		/// Rebuilds the frame; it returns at once if template, grid and both margins are unchanged.
		/// On a template change, blocks, corner rounding modules and sections are dropped before
		/// the new template is stored, so createSection lays out every section with the new
		/// template's sizes. Margin is set before setGrid because createSection reads it, and SizeX
		/// and SizeY are set after it because Width and Height depend on the new row and column
		/// counts.
		/// </summary>
		public void SetFrame(FrameTemplate template, Int32 rows, Int32 columns, Decimal xMargin, Decimal yMargin, Boolean addblocks = true)
		{
			if (Template == template && Rows == rows && Columns == columns && Margin.Left == xMargin && Margin.Bottom == yMargin)
				return;

			if (Template != template)
			{
				Blocks.Clear();
				clearRoundedModules();
				Sections.Clear();
				Template = template;
			}

			// Only normal templates take a custom flange; other templates always use their own
			// margin.
			Margin = Template.IsNormal ? new Margin(xMargin, yMargin) : new Margin(Template.Margin);
			// Moves the frame's position to minus the margins; createSection adds the margins back
			// onto LeftBottom when it places each section.
			SetPosition(-Margin.Left, -Margin.Bottom);

			setGrid(rows, columns, addblocks);
			SizeX = (Double)Width;
			SizeY = (Double)Height;

			// Round templates have no sections, so every module is dropped; on other templates
			// misplaced cable modules are unplaced and cable-less modules that are no longer
			// placed are removed.
			if (Template.IsRound)
				Modules.Clear();
			else
			{
				clearIncorrectPosModules();
				clearUnplacedStubs();
			}

			NotifyFrameChanged();
		}

		/// <summary>
		/// Raises every property whose value follows from template, grid or margins, so bound views
		/// refresh after a frame rebuild.
		/// </summary>
		public void NotifyFrameChanged()
		{
			OnPropertyChanged("Frame");
			OnPropertyChanged("Template");
			OnPropertyChanged("Width");
			OnPropertyChanged("Height");
			OnPropertyChanged("RealWidth");
			OnPropertyChanged("RealHeight");
			OnPropertyChanged("FullName");
			OnPropertyChanged("IsCorrectReserve");
			OnPropertyChanged("IsCorrectPacking");
		}

		/// <summary>
		/// Raises the two derived checks that depend on module placement and space use.
		/// </summary>
		public void NotifySpaceReserveChanged()
		{
			OnPropertyChanged("IsCorrectReserve");
			OnPropertyChanged("IsCorrectPacking");
		}

		public void NotifyChangedUnplacedModulesWithCables()
		{
			OnPropertyChanged("HasUnplacedModulesWithCables");
			NotifySpaceReserveChanged();
		}

		/// <summary>
		/// Sets the grid size and creates the missing sections; round templates stop after storing
		/// the counts. Existing sections are kept, except on rounding-strength templates, where
		/// corner flags depend on the grid size and a section whose flags would be stale is removed
		/// together with its block and modules and then recreated.
		/// </summary>
		private void setGrid(Int32 rows, Int32 columns, Boolean addblocks = true)
		{
			Int32 oldRows = Rows;
			Int32 oldColumns = Columns;
			Rows = rows;
			Columns = columns;
			if (Template.IsRound)
				return;

			for (Int32 row = 0; row < Rows; ++row)
				for (Int32 col = 0; col < Columns; ++col)
				{
					SectionKey key = new SectionKey(col, row);
					Section section = null;
					if (Sections.TryGetValue(key, out section) && section != null)
					{
						if (!Template.IsRoundingStrength)
							continue;
						// When the grid grows, any section that had corner flags may no longer be
						// a corner, so it is rebuilt.
						if ((oldRows < Rows || oldColumns < Columns) && section.AngularPosition != 0)
						{
							removeSectionComponents(section);
							Sections.Remove(key);
						}
						else if ((oldRows > Rows || oldColumns > Columns) &&
							((key.Y == Rows - 1 && key.LeftOrRightSection(oldColumns)) ||
							(key.X == Columns - 1 && key.TopOrBottomSection(oldRows))))
						{
							removeSectionComponents(section);
							Sections.Remove(key);
						}
						else
							continue;
					}  

					Int32 angularPosition = 0;
					// Corner flags follow the grid position: in a 2x3 grid section (0,0) is
					// LeftBottom, (2,0) RightBottom, (2,1) RightTop and (0,1) LeftTop; a 1x1 grid
					// gives its single section all four flags.
					if (Template.IsRoundingStrength)
					{
						if (col == 0 && row == 0)
							angularPosition |= (Int32)CornersFlag.LeftBottom;
						if (col == Columns - 1 && row == 0)
							angularPosition |= (Int32)CornersFlag.RightBottom;
						if (col == Columns - 1 && row == Rows - 1)
							angularPosition |= (Int32)CornersFlag.RightTop;
						if (col == 0 && row == Rows - 1)
							angularPosition |= (Int32)CornersFlag.LeftTop;
					}

					createSection(col, row, angularPosition, addblocks);
				}

			// Drops sections whose column or row lies outside the new grid, then removes blocks
			// that are unplaced or no longer inside any section.
			foreach (SectionKey deprecatedKey in Sections.Keys.Where(k => k.X >= Columns || k.Y >= Rows).ToList())
			{
				if (deprecatedKey.X >= Columns || deprecatedKey.Y >= Rows)
					Sections.Remove(deprecatedKey);
			}
			removeBlocksOutsideFrame();
		}

		/// <summary>
		/// Removes the section's block and handles its placed modules: those with a cable are only
		/// unplaced, so the cable keeps its sealing module, while cable-less ones are deleted.
		/// </summary>
		private void removeSectionComponents(Section section)
		{
			var block = Blocks.FirstOrDefault(b => GetContainingSection(b, Position.Zero, false).Equals(section));
			Blocks.Remove(block);
			foreach (var m in Modules.Where(m => m.IsPlaced && GetContainingSection(m, Position.Zero, false).Equals(section)).ToList())
			{
				if (m.IsWithCable)
					m.UnPlace();
				else
					Modules.Remove(m);
			}
		}

		/// <summary>
		/// Offsets a section from LeftBottom by the margin plus whole sections and spacings; with
		/// margin left 40, section width 120 and horizontal spacing 10, column 2 starts at 40 + 2 x
		/// 130 = 300.
		/// </summary>
		private Section createSection(Int32 x, Int32 y, Int32 angularPosition, Boolean addblocks = true)
		{
			var width = Template.SectionTemplate.Width;
			var height = Template.SectionTemplate.Height;
			var relativePos = new Position(Margin.Left + x * (width + Template.Spacing.Horizontal), Margin.Bottom + y * (height + Template.Spacing.Vertical));
			var section = new Section(LeftBottom + relativePos, width, height);
			section.AngularPosition = angularPosition;
			Sections.Add(new SectionKey(x, y), section);
			if (addblocks)
				createAndPlaceRequiredComponents(section);
			return section;
		}


		private String _name = String.Empty;
		/// <summary>
		/// Name of transit
		/// Purpose: label shows the name in the edit mode
		/// Default value — auto name
		/// <see cref="Project.UniqueTransitName"/>
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public String Name
		{
			get { return _name; }
			// Null or empty names are ignored, so a transit keeps its last name; FullName is
			// raised because it is derived from Name.
			set
			{
				if (String.IsNullOrEmpty(value))
					return;
				SetField(ref _name, value);
				OnPropertyChanged("FullName");
			}
		}

		/// <summary>
		/// A name is valid when no other transit in the project uses it; this transit is passed as
		/// the one to skip.
		/// </summary>
		public Boolean IsNameValid(String name)
		{
			return Project.FindTransitByName(name, this) == null;
		}

		public override String ToString()
		{
			return Name;
		}

		/// <summary>
		/// The hash follows Name, so a transit stored in a hashed collection changes its hash if it
		/// is renamed there.
		/// </summary>
		public override Int32 GetHashCode()
		{
			return Name.GetHashCode();
		}

		/// <summary>
		/// rows count
		/// </summary>
		/// <value>
		/// 0 < rows < 3 for normal frame
		/// </value>
		[DataMember]
		[XmlAttribute]
		public Int32 Rows
		{
			get { return _rows; }
			set { SetField(ref _rows, value); }
		}
		Int32 _rows;

		/// <summary>
		/// columns count
		/// </summary>
		/// <value>
		/// 0 < columns < 5 for normal frame
		/// </value>
		[DataMember]
		[XmlAttribute]
		public Int32 Columns
		{
			get { return _columns; }
			set { SetField(ref _columns, value); }
		}
		Int32 _columns;

		/// <summary>
		/// Lange of base flange of normal frame
		/// </summary>
		[DataMember]
		[XmlElement]
		public Margin Margin
		{
			get { return _margin; }
			set
			{
				// Compares by value, so assigning an equal Margin neither replaces the instance
				// nor marks the transit modified.
				if (ReferenceEquals(_margin, value) || (_margin != null && _margin.Equals(value)))
					return;
				_margin = value;
				SetLocallyUpdatedState();
			}
		}
		Margin _margin;
		#region Wholes
		[DataMember]
		[XmlElement]
		public Boolean IsFlangeHoles
		{
			get { return _isFlangeHoles; }
			set { SetField(ref _isFlangeHoles, value); }
		}
		Boolean _isFlangeHoles = true;

		/// <summary>
		/// Normal templates get the rectangular layout, which uses both counts; other templates get
		/// a ring of horizontalNo holes.
		/// </summary>
		public IList<DesignEntity> GetHoles(Int32 horizontalNo, Int32 verticalNo)
		{
			if (Template.IsNormal)
				return holesForRectFrame(horizontalNo, verticalNo);
			return getHolesForRoundFrame(horizontalNo);
		}

		/// <summary>
		/// Starts at the point HolesFlangeDistance below the top edge, straight above the centre,
		/// and turns that offset by 2 x pi / wholesNo for each hole, so 4 holes sit a quarter turn
		/// apart. Each hole is an entity of HolesDiameter size shifted by HolesRadius so that it is
		/// centred on the point. No holes are made when IsFlangeHoles is off or the count is 0.
		/// </summary>
		private IList<DesignEntity> getHolesForRoundFrame(Int32 wholesNo)
		{
			var wholes = new List<DesignEntity>();

			if (!IsFlangeHoles)
				return wholes;

			var delta = new Position(0, SizeY / 2) - new Position(0, Template.HolesFlangeDistance);
			for (Int32 i = 0; i < wholesNo; ++i)
			{
				var wholePos = Center + delta;
				wholes.Add(new DesignEntity(wholePos - new Position(Template.HolesRadius, Template.HolesRadius), Template.HolesDiameter, Template.HolesDiameter));
				delta.Rotate2D(2 * GeomHelper.M_PI / wholesNo);
			}

			return wholes;
		}

		/// <summary>
		/// Strength templates and frames with holes turned off get none. Otherwise there are four
		/// corner holes inset by HolesFlangeDistance, plus verticalNo evenly spaced holes on both
		/// the left and the right edge and horizontalNo on both the bottom and the top edge, 4 + 2v
		/// + 2h in all.
		/// </summary>
		private IList<DesignEntity> holesForRectFrame(Int32 horizontalNo, Int32 verticalNo)
		{
			var wholes = new List<DesignEntity>();

			if (!IsFlangeHoles || Template.IsStrength)
				return wholes;

			var leftBottom = LeftBottom + new Position(Template.HolesFlangeDistance, Template.HolesFlangeDistance);
			var rightBottom = RightBottom + new Position(-Template.HolesFlangeDistance, Template.HolesFlangeDistance);
			var leftTop = LeftTop + new Position(Template.HolesFlangeDistance, -Template.HolesFlangeDistance);
			var rightTop = RightTop + new Position(-Template.HolesFlangeDistance, -Template.HolesFlangeDistance);
			var pDelta = new Position(-Template.HolesRadius, -Template.HolesRadius);

			wholes.Add(new DesignEntity(leftBottom + pDelta, Template.HolesDiameter, Template.HolesDiameter));
			wholes.Add(new DesignEntity(leftTop + pDelta, Template.HolesDiameter, Template.HolesDiameter));
			wholes.Add(new DesignEntity(rightTop + pDelta, Template.HolesDiameter, Template.HolesDiameter));
			wholes.Add(new DesignEntity(rightBottom + pDelta, Template.HolesDiameter, Template.HolesDiameter));

			// vertical wholes
			var verticalNumber = verticalNo;
			var horizontalNumber = horizontalNo;
			// The gap between corner holes is split into count + 1 steps: a 400 gap with 3 holes
			// gives a step of 100, so holes sit at 100, 200 and 300 from the lower corner.
			var deltaY = (Decimal)(leftTop.Y - leftBottom.Y) / (verticalNumber + 1);
			var deltaX = (Decimal)(rightBottom.X - leftBottom.X) / (horizontalNumber + 1);
			for (Int32 i = 1; i <= verticalNumber; ++i)
			{
				wholes.Add(new DesignEntity(leftBottom + new Position(0, deltaY * i) + pDelta, Template.HolesDiameter, Template.HolesDiameter));
				wholes.Add(new DesignEntity(rightBottom + new Position(0, deltaY * i) + pDelta, Template.HolesDiameter, Template.HolesDiameter));
			}

			for (Int32 i = 1; i <= horizontalNumber; ++i)
			{
				wholes.Add(new DesignEntity(leftBottom + new Position(deltaX * i, 0) + pDelta, Template.HolesDiameter, Template.HolesDiameter));
				wholes.Add(new DesignEntity(leftTop + new Position(deltaX * i, 0) + pDelta, Template.HolesDiameter, Template.HolesDiameter));
			}

			return wholes;
		}
		#endregion

		/// <summary>
		/// Custom flange is setted
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Boolean IsCustomFlange
		{
			// True when either flange margin differs from the template's default margin.
			get { return Margin.Left != Template.Margin.Left || Margin.Bottom != Template.Margin.Bottom; }
		}

		/// <summary>
		/// Used to generate variables $1 in specification
		/// </summary>
		public Language Language{ get; set; }

		/// <summary>
		/// Order number
		/// Default value — first free number
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public Int32 OrderNum
		{
			get { return _orderNum; }
			set 
			{
				if (_orderNum == value)
					return;
				_orderNum = value;
				SetLocallyUpdatedState();
			}
		}
		Int32 _orderNum;

		/// <summary>
		/// Transit type
		/// Must be selected from the list of transit types.
		/// </summary>
		[DataMember]
		[XmlElement]
		public FrameTemplate Template
		{
			get { return _template; }
			set
			{
				if (ReferenceEquals(_template, value) || (_template != null && _template.Equals(value)))
					return;
				_template = value;
				SetLocallyUpdatedState();
			}
		}

		[IgnoreDataMember]
		[XmlIgnore]
		public IDictionary<SectionKey, Section> Sections
		{
			get
			{
				if (_sections == null)
					_sections = new SortedDictionary<SectionKey, Section>(new SortSectionComparer());
				return _sections;
			}
		}
		SortedDictionary<SectionKey, Section> _sections;
		#endregion

		/// <summary>
		/// Full scheme name for specification
		/// </summary>
		/// <param name="language">language for specification</param>
		public String GetFullSchemeName(Language language)
		{
			// The template's scheme-name format receives columns then rows, and the transit name
			// is put in front, as "name - scheme".
			var attrName = String.Format(Template.GetString(language, StringType.SchemeName), Columns, Rows);
			return String.Format("{0} - {1}", Name, attrName);
		}

		/// <summary>
		/// Full frame name for specification
		/// </summary>
		/// <param name="isFullInfo">is include additional information → material, is (not) flange holes (only for rectangled frame), is custom RVO depth</param>
		/// <param name="language">language for specification</param>
		public String GetFrameName(Boolean isFullInfo, Language language)
		{
			StringBuilder builder = new StringBuilder();
			// Extra info adds a no-holes note only for normal rectangular frames without holes,
			// the material name when the template's frame type bit is not among the material's
			// default products (always for round frames), and the custom flange margins.
			builder.AppendFormat(Template.GetString(language, StringType.SpecName), Columns, Rows);
			if (isFullInfo)
			{
				if (Template.IsRectangle && Template.IsNormal && !IsFlangeHoles)
					builder.AppendFormat(" {0}", Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("SPEC_NO_HOLES")));
				if (FrameMaterial != null)
				{
					if (((Int32)Template.FrameType & FrameMaterial.DefaultProducts) == 0 || Template.IsRound)
						builder.AppendFormat(" {0}", FrameMaterial.GetString(language, StringType.SpecName));
				}
				if (IsCustomFlange)
					builder.AppendFormat(Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("FLANGE_FORMAT")), Margin.Left.ToStr(), Margin.Bottom.ToStr());
			}
			return builder.ToString();
		}

		/// <summary>
		/// Full RVO name for specification
		/// </summary>
		/// <param name="isFullInfo">is include additional information → material, is (not) flange holes (only for rectangled frame), is custom RVO depth</param>
		/// <param name="language">language for specification</param>
		public String GetRVOName(Boolean isFullInfo, Language language)
		{
			// Same extras as GetFrameName, except that the material test uses the FrameRVO product
			// bit and a custom RVO depth is added.
			var builder = getNameRVO(language);
			if (isFullInfo)
			{
				if (Template.IsRectangle && Template.IsNormal && !IsFlangeHoles)
					builder.AppendFormat(" {0}", Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("SPEC_NO_HOLES")));
				if(RVOMaterial != null && ((Int32)ProductType.FrameRVO & RVOMaterial.DefaultProducts) == 0)
					builder.AppendFormat(" {0}", RVOMaterial.GetString(language, StringType.SpecName));
				if (IsCustomRVODepth)
					builder.AppendFormat(Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("DEPTH_FORMAT")), DepthRVO);
				if (IsCustomFlange)
					builder.AppendFormat(Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("FLANGE_FORMAT")), Margin.Left.ToStr(), Margin.Bottom.ToStr());
			}
			return builder.ToString();
		}

		/// <summary>
		/// Full RVO name for specification
		/// </summary>
		/// <param name="language">language for specification</param>
		public String GetRVONameWithDepth(Language language)
		{
			var builder = getNameRVO(language);
			if (IsCustomRVODepth)
				builder.AppendFormat(Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("DEPTH_FORMAT")), DepthRVO);
			return builder.ToString();
		}

		/// <summary>
		/// Round frames use the template's return name alone; other frames append the grid, giving
		/// "{name}.3.2" for 3 columns and 2 rows.
		/// </summary>
		private StringBuilder getNameRVO(Language language)
		{
			var builder = new StringBuilder();
			if (Template.IsRound)
				builder.AppendFormat("{0}", Template.GetReturnName(language));
			else
				builder.AppendFormat("{0}.{1}.{2}", Template.GetReturnName(language), Columns, Rows);
			return builder;
		}

		public String GetAnchorName(Boolean isFullInfo, Language language)
		{
			// The anchor name is built from the section width; the material is named only when it
			// is not a default product for anchors.
			Decimal width = Template.SectionTemplate.Width;

			StringBuilder builder = new StringBuilder();
			builder.AppendFormat(Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("ANCHOR_NAME_FORMAT")), width);
			if (isFullInfo)
				if (AnchorsMaterial != null && ((Int32)ProductType.Anchor & AnchorsMaterial.DefaultProducts) == 0)
					builder.AppendFormat(" {0}", AnchorsMaterial.GetString(language, StringType.SpecName));
			return builder.ToString();
		}

		/// <summary>
		/// Associates with the project (cables), seals (cable-module)
		/// </summary>
		public void UpdateLinks()
		{
			// Order matters: indexed cables are first swapped for the project's current instances,
			// then new unindexed cables are given to the project, and only then do modules relink
			// to the cable instances that remain.
			syncIndexedCablesWithProject();
			addNotIndexedCablesToProject();
			if (Modules != null)
				Modules.ForEach(x => x.UpdateLinkToCable(this));
		}

		/// <summary>
		/// Cables list references should represent the actual state of the project
		/// The cases after some Project.Cables updates in a multi-user mode (another user changes the list of cables (adds a new), we update the list of cables)
		/// Project.Cables -  {1st, 2nd, 3rd, 4th, 6th, 7th}
		/// Transit.Cables - {2nd, 4th, 7th}
		/// We have to replace with the object from project if versions are different.
		/// </summary>
		private void syncIndexedCablesWithProject()
		{
			if (Cables == null)
				return;
			// Unindexed cables are kept as they are, while an indexed cable is swapped for the
			// project's cable with that index or dropped when the project no longer has it; a new
			// list replaces the old one.
			var cabelsNew = new List<Cable>();
			foreach (var cable in Cables)
				if (String.IsNullOrWhiteSpace(cable.CableIndex))
					cabelsNew.Add(cable);
				else
				{
					var cableProject = Project.FindCableByIndex(cable.CableIndex, null);
					if (cableProject != null)
						cabelsNew.Add(cableProject);
				}
			Cables = cabelsNew;
		}

		/// <summary>
		/// automatically add new cables to the project if the transit  is the active project at the moment of calling
		/// (a cable the project already holds is not added twice)
		/// </summary>
		private void addNotIndexedCablesToProject()
		{
			if (Cables == null || Cables.Count == 0)
				return;
			// Adds only unindexed cables, and only when the project does not already hold that
			// same instance.
			foreach (var cable in Cables)
				if (String.IsNullOrWhiteSpace(cable.CableIndex) && !Project.Cables.Any(x => ReferenceEquals(x, cable)))
					Project.AddCable(cable);
		}

		#region components

		/// <summary>
		/// cables of transit
		/// </summary>
		[DataMember]
		[XmlArray]
		public List<Cable> Cables
		{
			get
			{
				// The list is created lazily, and DoLazyLoad runs on each read, so even internal
				// use of Cables may load data.
				if (_cables == null)
					_cables = new List<Cable>();
				DoLazyLoad();
				return _cables;
			}
			set
			{
				_cables = value;
			}
		}
		List<Cable> _cables;

		#region public cable methods
		/// <summary>
		/// Subscribes to the cable's changes and hands it to the project; passing a template also
		/// seals it at once, reusing a free module of that template when there is one.
		/// </summary>
		public void AddCable(Cable cable, ModuleTemplate template, Boolean setLocallyModified = true)
		{
			Cables.Add(cable);
			cable.PropertyChanged += onCableChanged;
			if (setLocallyModified)
				SetLocallyUpdatedState();
			addCableToProject(cable, setLocallyModified);
			if (template != null)
				AddModuleSealCable(cable, template);
		}

		/// <summary>
		/// A saved cable the project already holds by Id, or an indexed cable whose index the
		/// project already has, is not added again.
		/// </summary>
		private void addCableToProject(Cable cable, Boolean setLocallyModified = true)
		{
			// if cable is not new, not need to search similar cables
			if (cable.IsPersisted && Project.FindCableById(cable.Id) != null)
				return;
			if (!String.IsNullOrWhiteSpace(cable.CableIndex) && Project.FindCableByIndex(cable.CableIndex, null) != null)
				return;

			Project.AddCable(cable, setLocallyModified);
		}

		public void RemoveAllCables()
		{
			// Works on a copy because RemoveCable edits Cables during the loop; removals here do
			// not flag the transit as modified.
			var tmpCables = new List<Cable>(Cables);
			tmpCables.ForEach(x => RemoveCable(x, false));
			Cables.Clear();
		}

		/// <summary>
		/// Cables whose Id is not in the list are removed together, so the CableGroups change is
		/// raised once.
		/// </summary>
		public void RemoveCablesNotIn(List<Int64> ids, Boolean setLocallyModified = true)
		{
			var cablesToRemove = new List<Cable>();
			Cables.ForEach(x =>
			{
				if (!ids.Contains(x.Id))
					cablesToRemove.Add(x);
			});
			if (cablesToRemove.Count == 0)
				return;
			RemoveCables(cablesToRemove, setLocallyModified);
		}

		public void RemoveCables(IList<Cable> cables, Boolean setLocallyModified = true)
		{
			foreach (var cable in cables)
				RemoveCable(cable, setLocallyModified);
			OnPropertyChanged("CableGroups");
		}

		/// <summary>
		/// Unsubscribes first, so later changes to the removed cable no longer reach this transit.
		/// Only unindexed cables are deleted from the project, and the sealing module is removed
		/// only if it is not placed; a placed module stays in the frame without a cable.
		/// </summary>
		public void RemoveCable(Cable cable, Boolean setLocallyModified = true)
		{
			cable.PropertyChanged -= onCableChanged;
			Cables.RemoveAll(x => x == cable);
			if (setLocallyModified)
				SetLocallyUpdatedState();
			if (String.IsNullOrWhiteSpace(cable.CableIndex))
				Project.DeleteCable(cable);
			UnsealCable(cable, false);
		}

		/// <summary>
		/// The sealing module is looked up before RemoveCable unseals the old cable, so the new
		/// cable can be put into that same module afterwards.
		/// </summary>
		internal void ExchangeCable(Cable oldCable, Cable newCable)
		{
			var module = FindSealingModule(oldCable);
			RemoveCable(oldCable);
			AddCable(newCable, null);
			if (module != null)
				module.Cable = newCable;
		}

		/// <summary>
		/// A diameter change that makes the sealing module invalid unseals the cable and removes
		/// the module; diameter or mark changes on unindexed cables also mark the transit modified.
		/// </summary>
		private void onCableChanged(object sender, PropertyChangedEventArgs e)
		{
			var c = sender as Cable;
			if (c == null)
				return;

			if (e.PropertyName.Equals("Diameter"))
			{
				var module = FindSealingModule(sender as Cable);
				if (module != null && !module.IsSealingValid)
					UnsealCable(module, true);
			}

			if(String.IsNullOrWhiteSpace(c.CableIndex))
				if (e.PropertyName.Equals("Diameter") || e.PropertyName.Equals("MarkCable"))
					SetLocallyUpdatedState();
		}

		/// <summary>
		/// Returns the first cable with that index other than exceptCable, or null.
		/// </summary>
		public Cable FindCableByIndex(String index, Cable exceptCable)
		{
			var result = Cables.FindAll(x => {
					return x != exceptCable && x.CableIndex.Equals(index);
				});
			return result.Count > 0 ? result[0] : null;
		}

		public Cable FindCableById(Int64 id)
		{
			var result = Cables.FindAll(x => {
					return x.Id == id;
				});
			return result.Count > 0 ? result[0] : null;
		}

		/// <summary>
		/// Resolves which cable a module should point to: a saved cable by Id among this transit's
		/// cables, a named cable by index in the project, and otherwise the cable itself when it is
		/// already here.
		/// </summary>
		internal Cable FindCableForModule(Cable cable)
		{
			// если кабель записан в Б, то ищем его по Id
			if (cable.Id > 0)
				return FindCableById(cable.Id);
			// если новый кабель и проименован, то ищем его по индексу
			if (!String.IsNullOrEmpty(cable.CableIndex))
				return Project.FindCableByIndex(cable.CableIndex, null);
			// For an unsaved cable with no index, the first unsealed cable of the same diameter is
			// used, unless the cable is already one of this transit's own (a pasted transit's).
			return Cables.FirstOrDefault(x => ReferenceEquals(x, cable)) ?? Cables.FirstOrDefault(x => x.Diameter == cable.Diameter && FindSealingModule(x) == null);
		}
		#endregion


		/// <summary>
		/// Add New Virtual Cable to Cable groups
		/// </summary>
		public void AddNewCablesGroup()
		{
			// A new group starts as one cable of diameter 0; the template that fits that diameter
			// seals it, and if none is found the cable stays unsealed.
			const Decimal DEFAULT_DIAMETER = 0.0m;
			var cable = new Cable();
			ModuleTemplate template = null;
			Project.Templates.GetApplicableModulesTemplates(DEFAULT_DIAMETER, out template);
			AddCable(cable, template);
			OnPropertyChanged("CableGroups");
		}

		/// <summary>
		/// Each cable loses its current module completely before a module of the new template seals
		/// it.
		/// </summary>
		internal void SetCablesModuleTemplate(ObservableCollection<Cable> cables, ModuleTemplate template)
		{
			foreach (var cable in cables)
			{
				UnsealCable(cable, true);
				AddModuleSealCable(cable, template);
			}
		}

		/// <summary>
		/// Setting Diameter can already unseal the cable through onCableChanged; a module that is
		/// still invalid or has a different template is removed, and any cable left without a
		/// module is sealed anew.
		/// </summary>
		internal void SetCablesDiameter(ObservableCollection<Cable> cables, Decimal diameter, ModuleTemplate template)
		{
			foreach (var cable in cables)
			{
				cable.Diameter = diameter;
				var module = FindSealingModule(cable);
				if (module != null && (!module.IsSealingValid || !module.Template.Equals(template)))
				{
					UnsealCable(module, true);
					module = null;
				}
				if (module == null)
					AddModuleSealCable(cable, template);
			}
		}
	
		/// <summary>
		/// A cable counts as sealed and packed only when its module exists, is placed and lies
		/// fully inside a section.
		/// </summary>
		public Boolean IsCableSealedAndPacked(Cable cable)
		{
			var module = FindSealingModule(cable);
			if (module == null)
				return false;
			if (!module.IsPlaced)
				return false;
			return GetContainingSection(module, Position.Zero, false) != null;
		}

		/// <summary>
		/// will be destroyed (removed all objects)
		/// </summary>
		public void UnsealCable(Cable cable, Boolean alwaysRemove)
		{
			var module = FindSealingModule(cable);
			if (module == null)
				return;
			UnsealCable(module, alwaysRemove);
		}

		/// <summary>
		/// Without alwaysRemove a placed module keeps its place as an empty module; it is removed
		/// from Modules only when it ends up unplaced.
		/// </summary>
		public void UnsealCable(Module module, Boolean alwaysRemove)
		{
			module.UnsealCable();
			if (alwaysRemove)
				module.UnPlace();
			if (!module.IsPlaced)
				Modules.Remove(module);
			SetLocallyUpdatedState();
		}

		/// <summary>
		/// Сables groups (вabel groups) get from <see cref="Cables"/> by marking
		/// (diameter and index must be equal values in group)
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ObservableCollection<CableGroup> CableGroups
		{
			// Built anew on each read: cables fall into the group they are Equal to, the first
			// cable founds it, and groups are sorted by Index then Diameter, so edits to the
			// returned collection are not kept.
			get
			{
				var allGroups = new List<CableGroup>();
				foreach (var cable in Cables)
				{
					var group = new CableGroup(cable) { Transit = this, Language = this.Language };
					int idx = allGroups.IndexOf(group);
					if (idx >= 0)
					{
						group = allGroups[idx];
						group.Cables.Add(cable);
					}
					else
						allGroups.Add(group);
				}
				return new ObservableCollection<CableGroup>(allGroups.OrderBy(x => x.Index).ThenBy(x => x.Diameter));
			}
		}
		#endregion

		#region blocks & modules

		#region blocks

		/// <summary>
		/// securing blocks
		/// default — 2 for section with one circled RVO and 4 for other types
		/// Nevertheless the blocks should be placed in the act of RVO
		/// </summary>
		[DataMember]
		[XmlArray]
		public ObservableCollection<Block> Blocks
		{
			// Lazily created like Cables, and reading it runs DoLazyLoad.
			get
			{
				if (_blocks == null)
					_blocks = new ObservableCollection<Block>();
				DoLazyLoad();
				return _blocks;
			}
			set
			{
				_blocks = value;
			}
		}
		ObservableCollection<Block> _blocks;

		/// <summary>
		/// Rebuilds every section's block and corner rounding modules from scratch, for example
		/// after the block template changes.
		/// </summary>
		internal void ResetRequiredComponents()
		{
			Blocks.Clear();
			clearRoundedModules();
			foreach (var section in Sections.Values)
				createAndPlaceRequiredComponents(section);
		}

		/// <summary>
		/// Modules whose template has a non-zero rounding radius are the corner fillers made by
		/// createAndPlaceRequiredComponents.
		/// </summary>
		private void clearRoundedModules()
		{
			var incorrectRoundedModules = Modules.Where(m => m.Template.RoundingRadius != 0).ToList();
			foreach (var module in incorrectRoundedModules)
				Modules.Remove(module);
		}

		/// <summary>
		/// Adds one block per section when the section template has a block template. Corner
		/// sections also get one rounding module for each set corner flag, so a 1x1 rounded frame
		/// gets four.
		/// </summary>
		private void createAndPlaceRequiredComponents(Section section)
		{
			var blockTemplate = Template.SectionTemplate.BlockTemplate;
			if (blockTemplate == null)
				return;
			var block = new Block(blockTemplate);
			Blocks.Add(block);
			block.Position = section.GetDifinitionPosition(blockTemplate, Template.InnerRoundingRadius);
			if (section.AngularPosition == 0)
				return;
			var positions = new List<CornersFlag>() {
				CornersFlag.LeftTop,
				CornersFlag.LeftBottom,
				CornersFlag.RightTop,
				CornersFlag.RightBottom
			};
			foreach (var key in positions)
				if ((section.AngularPosition & (Int32)key) != 0)
				{
					var module = new Module(Project.Templates.GetRoundingModuleTemplate(Template.InnerRoundingRadius))
					{
						Position = section.CornerModulePosition(Template.InnerRoundingRadius, key),
						RoundingCorners = (Int32)key
					};             
					Modules.Add(module);
				}
		}

		/// <summary>
		/// use only for NORMAL forme
		/// </summary>
		private void removeBlocksOutsideFrame()
		{
			// Unplaced blocks are removed too, not only those outside the frame.
			var removedBlocks = Blocks.Where(x => !x.IsPlaced || GetContainingSection(x, Position.Zero, false) == null).ToList();
			foreach (var block in removedBlocks)
				Blocks.Remove(block);
		}

		/// <summary>
		/// Only placed entities can collide; the entity itself is skipped so a block is not tested
		/// against itself.
		/// </summary>
		internal bool intersectWithBlocks(DesignEntity entity)
		{
			if (!entity.IsPlaced)
				return false;
			foreach (var block in Blocks)
				// для блоков позиция объекта определяется его верхним левым углом
				if (!ReferenceEquals(block, entity) && block.IsPlaced && AreSolidIntersected(block, entity, Position.Zero))
					return true;
			return false;
		}

		internal bool intersectWithRoundedModules(DesignEntity entity)
		{
			if (!entity.IsPlaced)
				return false;
			// Only corner rounding modules are tested, against the entity's LeftTop to RightBottom
			// rectangle.
			foreach (var module in Modules.Where(x => x.Template.RoundingRadius != 0))
				// для блоков позиция объекта определяется его верхним левым углом
				if (!ReferenceEquals(module, entity) && module.IsPlaced && AreSolidIntersected(module, entity.LeftTop, entity.RightBottom, Position.Zero))
					return true;
			return false;
		}

		#endregion

		/// <summary>
		/// The modules
		/// </summary>
		[DataMember]
		[XmlArray]
		public ObservableCollection<Module> Modules
		{
			get
			{
				if (_modules == null)
					_modules = new ObservableCollection<Module>();
				DoLazyLoad();
				return _modules;
			}
			set
			{
				_modules = value;
			}
		}
		private ObservableCollection<Module> _modules;

		/// <summary>
		/// Copies only the modules that hold a cable, so trial fills can move them freely.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public IList<Module> ModulesToSealClone
		{
			get
			{
				IList<Module> clone = new List<Module>();
				Modules.ForEach(x => addModuleCloneToSeal(clone, x));
				return clone;
			}
		}

		private void addModuleCloneToSeal(IList<Module> clone, Module m)
		{
			if (m.Cable == null)
				return;
			clone.Add(new Module(m));
		}

		/// <summary>
		/// Lists placed modules for the specification. Modules 5 or 10 wide are counted as rows: a
		/// row entry is added when the running length is 0, and the length wraps by the section
		/// width. With width 20, four 5-wide modules give one row and the fifth starts another.
		/// Other modules are listed one by one, and every entry then gets its specification name.
		/// </summary>
		public List<Module> GetModulesForSpec(Language language)
		{
			var listForSpec = new List<Module>();

			int rowed6Length = 0, rowed11Length = 0;

			foreach (var m in Modules)
			{
				if (!m.IsPlaced)
					continue;

				int length = (int)m.SizeX;

				if (length == 5)
				{
					if (rowed6Length == 0)
						addModulesRow(listForSpec, m);
					rowed6Length = (rowed6Length + (int)m.SizeX) % (int)Template.SectionTemplate.Width;
				}
				else if (length == 10)
				{
					if (rowed11Length == 0)
						addModulesRow(listForSpec, m);
					rowed11Length = (rowed11Length + (int)m.SizeX) % (int)Template.SectionTemplate.Width;
				}
				else
				{
					listForSpec.Add(m);
				}
			}
			listForSpec.ForEach(x => x.GenSpecFullName(this, language));
			return listForSpec;
		}

		private void addModulesRow(List<Module> result, Module m)
		{
			var row = new Module(m.Template);
			row.SetAsRow((int)Template.SectionTemplate.Width);
			result.Add(row);
		}

		/// <summary>
		/// Unplaced modules that hold a cable, sorted by template height and grouped by template.
		/// </summary>
		public List<ModulesSource> GetModuleGroupsToSeal(Language language)
		{
			var collection = Modules
				.Where(x => !x.IsPlaced && x.IsWithCable)
				.OrderBy(x => x.Template.SizeY)
				.GroupBy(x => x.Template)
				.ToList();
			return getGroups(collection, language);
		}

		/// <summary>
		/// groupped by template
		/// </summary>
		public IList<ModulesSource> GetSealedModuleGroups(Language language)
		{
			// Modules inside a section grouped by template, with all non-cap groups ahead of the
			// cap groups.
			var collection = Modules
				.Where(x => GetContainingSection(x, Position.Zero, false) != null && !x.IsCap)
				.OrderBy(x => x.Template.SizeY)
				.GroupBy(x => x.Template)
				.ToList();
			var result = getGroups(collection, language);
			collection = Modules
				.Where(x => GetContainingSection(x, Position.Zero, false) != null && x.IsCap)
				.OrderBy(x => x.Template.SizeY)
				.GroupBy(x => x.Template)
				.ToList();
			result.AddRange(getGroups(collection, language));
			return result;
		}

		/// <summary>
		/// groupped by template
		/// </summary>
		public IList<ModulesSource> GetSealedModuleDetailedGroups(Language language)
		{
			// Like GetSealedModuleGroups, but grouped per module and section using
			// ModuleDetailsEqualityComparer, so each entry also records its section key.
			var collection = Modules
				.Where(x => GetContainingSection(x, Position.Zero, false) != null && !x.IsCap)
				.OrderBy(x => x.Template.SizeY)
				.GroupBy(x => new PlacedModuleGroup(x, GetContainingSectionKey(x, Position.Zero, false)), new ModuleDetailsEqualityComparer())
				.ToList();
			var result = getGroups(collection, language);

			collection = Modules
				.Where(x => GetContainingSection(x, Position.Zero, false) != null && x.IsCap)
				.OrderBy(x => x.Template.SizeY)
				.GroupBy(x => new PlacedModuleGroup(x, GetContainingSectionKey(x, Position.Zero, false)), new ModuleDetailsEqualityComparer())
				.ToList();
			result.AddRange(getGroups(collection, language));
			return result;
		}

		private List<ModulesSource> getGroups(IList<IGrouping<PlacedModuleGroup, Module>> groups, Language language)
		{
			var result = new List<ModulesSource>();
			foreach (var g in groups)
			{
				var el = new ModulesSource(language);
				foreach (var module in g)
					el.Add(module, g.Key.SectionKey);
				result.Add(el);
			}
			return result;
		}

		private List<ModulesSource> getGroups(IList<IGrouping<ModuleTemplate, Module>> groups, Language language)
		{
			var result = new List<ModulesSource>();
			foreach (var g in groups)
			{
				var el = new ModulesSource(language);
				foreach (var module in g)
					el.Add(module);
				result.Add(el);
			}
			return result;
		}

		/// <summary>
		/// Reserve >= 0.1 x Then WorkingSpace
		/// requires some optimization code, because for any changes automatically recalculated a couple of functions
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Boolean IsCorrectReserve
		{
			// Compares the free fraction of working space with the project's SpaceReserve divided
			// by 100.
			get { return UnusedPart >= Project.SpaceReserve / 100; }
		}

		/// <summary>
		/// The percentage of unused space (NOTE: the space of indivisible modules can not be reduced)
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal UnusedPart
		{
			get
			{
				// The free share is 1 - UsedSpace / WorkingSpace, so 3000 used out of 10000 gives
				// 0.7.
				new AutoFill(this);
				return 1 - (Decimal)(UsedSpace / WorkingSpace);
			} 
		}

		public double UsedSpace
		{
			get
			{
				double space = 0;
				// Reads the backing field directly, so no lazy load runs here.
				_modules.ForEach(x => space += x.UsedSpace);
				return space;
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Boolean IsCorrectPacking
		{
			get
			{
				// Packing is checked by a full AnchorPlatesCalc on each read.
				var calc = new AnchorPlatesCalc(this);
				calc.Calculate();
				return calc.IsCorrectPlates;
			}
		}

		/// <summary>
		/// Working space of transit
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Double WorkingSpace
		{
			get
			{
				return SectionsWorkingSpace(Template, Rows * Columns);
			}
		}

		/// <summary>
		/// Working space per section times the count, less the corner loss on rounding-strength
		/// templates: 4 x (r x r - (r / 2)^2) when r exceeds 20, otherwise 4 x r x r. For r = 30
		/// that is 4 x (900 - 225) = 2700; for r = 10 it is 400.
		/// </summary>
		public static Double SectionsWorkingSpace(FrameTemplate template, Int32 sectionNo)
		{
			var roundingDefect = template.IsRoundingStrength ? 
				(4 * (template.InnerRoundingRadius * template.InnerRoundingRadius - (template.InnerRoundingRadius > 20 ? (template.InnerRoundingRadius / 2 * template.InnerRoundingRadius / 2) : 0)))
				: 
				0;
			return (Double)template.SectionTemplate.WorkingSpace * sectionNo - roundingDefect;
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Boolean HasUnplacedModulesWithCables
		{
			// True when a cable's module still waits to be placed.
			get { return Modules.FirstOrDefault(x => x.IsWithCable && !x.IsPlaced) != null; }
		}

		public void ClearModules()
		{
			var modules = new List<DesignEntity>(Modules);
			ClearModules(modules);
		}

		public void ClearModules(List<DesignEntity> entities)
		{
			entities.ForEach(x => ClearModule(x as Module));
		}

		/// <summary>
		/// Skips null, unplaced and fixed modules; the others are unplaced, and only cable-less
		/// ones are deleted, so a cable keeps its sealing module.
		/// </summary>
		public void ClearModule(Module module)
		{
			if (module == null)
				return;
			if (!module.IsPlaced || !module.Template.IsMoveable)
				return;
			module.UnPlace();
			if (module.Cable == null)
				Modules.Remove(module);
			SetLocallyUpdatedState();
		}


		private void clearUnplacedStubs()
		{
			// Drops empty modules that are not placed, since without a cable or position they
			// carry nothing.
			var deletedModules = Modules.Where(x => !x.IsWithCable && !x.IsPlaced).ToList();
			foreach (var module in deletedModules)
				Modules.Remove(module);
		}

		private void clearIncorrectPosModules()
		{
			// Modules outside every section or overlapping a block or corner module: cable modules
			// are unplaced, others are deleted.
			var intersected = Modules.Where(x => GetContainingSection(x, Position.Zero, false) == null || intersectWithBlocks(x) || intersectWithRoundedModules(x)).ToList();
			foreach (var module in intersected)
				if (module.IsWithCable)
				{
					module.UnPlace();
					continue;
				}
				else
					Modules.Remove(module);
		}

		/// <summary>
		/// Sets a seal module on area relatively frame left bottom coordinate.
		/// The method is called only after setting of correct coordinates
		/// </summary>
		/// <param name="module">The setting module</param>
		/// <param name="posLeftBottom">The absolute position of left bottom corner</param>
		public void SetModule(Module module, Position posLeftBottom)
		{
			// Adds the module only when this instance is not yet in Modules, so moving a module
			// never duplicates it.
			module.Position = posLeftBottom; 
			if (Modules.FirstOrDefault(x => x == module) == null)
				Modules.Add(module);
			SetLocallyUpdatedState();
		}

		public void AddModuleSealCable(Cable cable, ModuleTemplate template)
		{
			if (template == null)
				return;
			// An existing empty, non-cap module of the same template is reused before a new one is
			// made.
			var module = findSealingEmptyModule(template);
			if (module == null)
			{
				module = new Module(template);
				Modules.Add(module);
			}
			module.Cable = cable;
		}

		private Module findSealingEmptyModule(ModuleTemplate template)
		{
			return Modules.FirstOrDefault(x => x.Template.Equals(template) && !x.IsCap && x.Cable == null);
		}

		internal Module FindSealingModule(Cable cable)
		{
			// Only modules that hold a cable are matched, by the same cable instance.
			return Modules.FirstOrDefault(x => x.IsWithCable && x.Cable == cable);
		}
		#endregion

		#region frame sizes

		#region Multiple input point coordinates

		/// <summary>
		/// Raw setter
		/// </summary>
		[DataMember]
		[XmlIgnore]
		public override Position Position 
		{ 
			// Serialized for data contracts but left out of XML.
			get { return base.Position; } 
			set { base.Position = value; } 
		}
		#endregion

		#region position & size dependences
		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal Width
		{
			get
			{
				return getWidth(Margin, false);
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal RealWidth
		{
			get
			{
				return getWidth(Margin, true);
			}
		}

		/// <summary>
		/// Calculate the total length of transit by sections, spacing and margin with current settings
		/// </summary>
		private Decimal getWidth(Margin margin, Boolean useRealWidth)
		{
			// Width is margin width plus Columns section widths plus Columns - 1 spacings; the
			// real width uses the section template's horizontal spacing in place of its width.
			// With 3 columns, spacing 10, margin width 80 and width 120 the result is 20 + 80 +
			// 360 = 460.
			var spacing = Template.Spacing.Horizontal;
			var sectionWidth = useRealWidth ? Template.SectionTemplate.Spacing.Horizontal : Template.SectionTemplate.Width;
			var width = (spacing * (Columns - 1) + (Decimal)margin.Width + sectionWidth * Columns);
			return width;
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal Height
		{
			get
			{
				return getHeight(Margin, false);
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal RealHeight
		{
			get
			{
				return getHeight(Margin, true);
			}
		}

		/// <summary>
		/// Calculate the total height of transit by sections, spacing and margin with current settings
		/// </summary>
		private Decimal getHeight(Margin margin, Boolean useRealHeight)
		{
			// Same pattern on the vertical axis, with Rows, vertical spacing and margin height.
			var spacing = Template.Spacing.Vertical;
			var sectionHeight = useRealHeight ? Template.SectionTemplate.Spacing.Vertical : Template.SectionTemplate.Height;
			var height = (spacing * (Rows - 1) + (Decimal)margin.Height + sectionHeight * Rows);
			return height;
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal ApertureSizeX
		{
			get
			{
				// Both axes are rounded away from zero.
				return Math.Round(getWidth(Template.Margin, true), 0, MidpointRounding.AwayFromZero) - (Template.MarginMountRVM.Left + Template.MarginMountRVM.Right);
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal ApertureSizeY
		{
			get
			{
				return Math.Round(getHeight(Template.Margin, true), 0, MidpointRounding.AwayFromZero) - (Template.MarginMountRVM.Top + Template.MarginMountRVM.Bottom);
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal ApertureRVOSizeX
		{
			get
			{
				// Unrounded, and the RVO mount margins are subtracted instead of the RVM ones.
				return getWidth(Template.Margin, true) - (Template.MarginMountRVO.Left + Template.MarginMountRVO.Right);
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public Decimal ApertureRVOSizeY
		{
			get
			{
				return getHeight(Template.Margin, true) - (Template.MarginMountRVO.Top + Template.MarginMountRVO.Bottom);
			}
		}

		public Double FrameZoomCoeff
		{
			get 
			{
				// Rectangular frames are drawn at scale 1; round ones are scaled to 300 / (Height
				// + 30), so a height of 270 gives 1.
				if (!Template.IsRound)
					return 1;
				return  300 / ((Double)Height + 30);
			}
		}
		#endregion

		#endregion

		#region Drag and drop (D&D)
		public Position TryAdjustFillingPos(Position posLeftBottom, Position posRightTop)
		{
			// Uses the enlarged section test, then snaps the position relative to the section to
			// the CELL_SIZE grid; returns null when no section contains the shape.
			Section sec = GetContainingSection(posLeftBottom, posRightTop, Position.Zero, true);
			if (sec == null)
				return null;
			var relPos = sec.ToRelative(posLeftBottom);
			relPos.RoundToCell(Config.CELL_SIZE, Config.CELL_SIZE);
			return sec.ToAbsolute(relPos);
		}

		/// <summary>
		/// Returns the translation that snaps the entity to the cell grid of its section, or null
		/// outside any section. Entities assigned to a section are searched at their current spot,
		/// pinned to its left edge and kept within its height: with a section height of 120 and an
		/// entity height of 20, a relative Y of 110 becomes 100.
		/// </summary>
		public Position TryAdjustFillingTranslate(DesignEntity entity, Position posTranslate)
		{
			Section sec = GetContainingSection(entity, entity.AssignedToSection ? Position.Zero : posTranslate, true);
			if (sec == null)
				return null;
			var relPos = sec.ToRelative(entity.LeftBottom + posTranslate);
			relPos.RoundToCell(Config.CELL_SIZE, Config.CELL_SIZE);
			if (entity.AssignedToSection)
			{
				relPos.X = 0;
				if (Config.IsLess(relPos.Y, 0))
					relPos.Y = 0;
				else if (Config.IsLess(sec.SizeY - entity.SizeY, relPos.Y))
					relPos.Y = sec.SizeY - entity.SizeY;
			}
			posTranslate = sec.ToAbsolute(relPos) - entity.LeftBottom;
			return posTranslate;
		}

		#region public methods	
		/// <summary>
		/// its equval:
		/// GetContainingSection(...) != null || !SolidContainsOrIntersected(...)
		/// && !IsIntersectWithFillings(...)
		/// </summary>
		public Boolean CheckPosCorrect(Position posLeftBottom, Position posRightTop)
		{
			// A shape is allowed inside a section or when it does not touch any section at all; in
			// both cases it must not overlap a placed module or block.
			return (GetContainingSection(posLeftBottom, posRightTop, Position.Zero, false) != null || !SolidContainsOrIntersected(posLeftBottom, posRightTop, Position.Zero))
				&& !IsIntersectWithFillings(posLeftBottom, posRightTop, Position.Zero);
		}

		/// <summary>
		/// its equval:
		/// GetContainingSection(...) != null || !SolidContainsOrIntersected(...)
		/// && !IsIntersectWithFillings(...)
		/// </summary>
		public Boolean CheckPosCorrect(DesignEntity entity, Position posTranslate, List<DesignEntity> exceptEntities)
		{
			// Section-assigned entities are tested at their current place for containment, but the
			// translation still applies to the overlap tests.
			return (GetContainingSection(entity, entity.AssignedToSection ? Position.Zero : posTranslate, false) != null || !SolidContainsOrIntersected(entity, posTranslate))
				&& !IsIntersectWithFillings(entity, posTranslate, exceptEntities);
		}

		#endregion 

		#region private methods

		/// <summary>
		/// 1) then entity is placed
		/// 2) its full inside of section
		/// INFO: use only for one entity
		/// </summary>
		public Section GetContainingSection(DesignEntity entity, Position movePosDir, Boolean useIncreasedSection)
		{
			// Unplaced entities have no section.
			if (!entity.IsPlaced)
				return null;
			return GetContainingSection(entity.LeftBottom, entity.RightTop, movePosDir, useIncreasedSection);
		}
		/// <summary>
		/// its full inside of section
		/// </summary>
		public Section GetContainingSection(Position leftBottom, Position rightTop, Position movePosDir, Boolean useIncreasedSection)
		{
			// Returns the first section, in sorted key order, that fully contains the rectangle.
			foreach (var s in Sections.Values)
				if (s.SolidContains(leftBottom, rightTop, movePosDir, useIncreasedSection))
					return s;
			return null;
		}

		/// <summary>
		/// 1) then entity is placed
		/// 2) its full inside of section
		/// INFO: use only for one entity
		/// </summary>
		public SectionKey GetContainingSectionKey(DesignEntity entity, Position movePosDir, Boolean useIncreasedSection)
		{
			if (!entity.IsPlaced)
				return null;
			return GetContainingSectionKey(entity.LeftBottom, entity.RightTop, movePosDir, useIncreasedSection);
		}

		/// <summary>
		/// its full inside of section
		/// </summary>
		public SectionKey GetContainingSectionKey(Position leftBottom, Position rightTop, Position movePosDir, Boolean useIncreasedSection)
		{
			foreach (var pair in Sections)
				if (pair.Value.SolidContains(leftBottom, rightTop, movePosDir, useIncreasedSection))
					return pair.Key;
			return null;
		}

		/// <summary>
		/// its equval: !CheckPosCorrect(...)
		/// </summary>
		/// <remarks>
		/// WARN: light method, no warranty for placed correct or incorrect entities
		/// </remarks>
		public Boolean IsIntersectWithFillings(DesignEntity entity, Position movePosDir = null, List<DesignEntity> exceptEntities = null)
		{
			// Skips the entity itself, unplaced modules and excepted ones. A module with a
			// non-zero ExcludeSize must also overlap the entity's LeftTop to RightBottom rectangle
			// before its full overlap counts; blocks are tested without exceptions.
			Position posTranslate = movePosDir != null ? movePosDir : Position.Zero;

			foreach (var module in Modules)
				if (!ReferenceEquals(module, entity)
					&& module.IsPlaced 
					&& 
					(exceptEntities == null || exceptEntities.FirstOrDefault(x => ReferenceEquals(x, module)) == null) 
					&& (module.ExcludeSize == 0 
						|| AreSolidIntersected(module, entity.LeftTop , entity.RightBottom, posTranslate)
					)
					&& AreSolidIntersected(module, entity, posTranslate))
					return true;

			foreach (var block in Blocks)
				if (!ReferenceEquals(block, entity) 
					&& block.IsPlaced 
					&& AreSolidIntersected(block, entity, posTranslate))
					return true;
			return false;
		}


		/// <summary>
		/// WARN: light method, no warranty for placed correct or incorrect entities
		/// </summary>
		public Boolean IsIntersectWithFillings(Position leftTop, Position rightBottom, Position movePosDir = null)
		{
			Position posTranslate = movePosDir != null ? movePosDir : Position.Zero;

			// Tests every placed module and block, with no entity to skip.
			foreach (var module in Modules)
				if (module.IsPlaced && AreSolidIntersected(module, leftTop, rightBottom, posTranslate))
					return true;

			foreach (var block in Blocks)
				if (block.IsPlaced && AreSolidIntersected(block, leftTop, rightBottom, posTranslate))
					return true;
			return false;
		}

		#endregion 
		#endregion


		public override void UnPersist()
		{
			// Children are unpersisted with the transit, except indexed cables, which other
			// transits can share through the project.
			Modules.ForEach(module => module.UnPersist());
			Blocks.ForEach(block => block.UnPersist());
			Cables.ForEach(cable => 
				{
					// не автомартически очищать кабели, которые участвуют в индексе
					if (String.IsNullOrWhiteSpace(cable.CableIndex))
						cable.UnPersist();
				});
			base.UnPersist();
		}

		/// <summary>
		/// Replaces module, block and frame templates with the equal instances from the given set,
		/// where one exists. The frame template is written to the field so no modification is
		/// flagged, then the position, grid and size are rebuilt without adding blocks; sections
		/// that already exist are kept unless the rounding rules in setGrid remove them.
		/// </summary>
		public void UpdateTemplates(Templates templates)
		{
			var modulesTemplates = templates.ModuleTemplates;
			foreach (var m in Modules)
			{
				var index = modulesTemplates.IndexOf(m.Template);
				if (index >= 0)
					m.Template = modulesTemplates[index];
			}
			var blockTemplates = templates.BlockTemplates;
			foreach (var m in Blocks)
			{
				var index = blockTemplates.IndexOf(m.Template);
				if (index >= 0)
					m.Template = blockTemplates[index];
			}
			var frameTemplates = templates.FrameTemplates;
			var tempIndex = frameTemplates.IndexOf(Template);
			if (tempIndex >= 0)
			{
				_template = frameTemplates[tempIndex];
				SetPosition(-Margin.Left, -Margin.Bottom);
				setGrid(Rows, Columns, false);
				SizeX = (Double)Width;
				SizeY = (Double)Height;
			}
		}

	}
}
