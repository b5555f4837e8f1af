/*
 * Places modules into the sections of a frame, tops them up with stub modules, and finds a section
 * grid in which the given modules fit. Execute clears the transit and then walks every section: a
 * plain section is filled as one rectangle from the bottom up, and a rounded one as several strips
 * around its corners. fillRectangle takes the tallest fitting module for the left end of each row,
 * and fillRow repeats modules of that height across the row. Both fall back to new stubs of the
 * current stub type, which are appended to the shared module list. CalcSections runs Execute on a
 * fresh Transit for each grid size and stops at the first grid that takes every module.
 */
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CS.BusinessLayer.Model
{
    /// <summary>
    /// Execute and Clear work on _transit, which only the Transit constructor sets, so a fill needs
    /// an instance built from a Transit; CalcSections builds such instances itself.
    /// </summary>
    public class AutoFill
    {
        public enum FillResult
        {
            Success,
            InsufficientSpace,
            UnableToFill,
            Cancel
        }

        /// <summary>
        /// Margin used when comparing corner radii and the threshold of 20 in
        /// fillingRoundedSection.
        /// </summary>
        const double tolerance = 1e-05;

        IList<Module> _modules;
        Transit _transit;
        /// <summary>
        /// Stub type given to new modules; Execute and CalcSections overwrite it before filling.
        /// </summary>
        TypeModule _stubsType = TypeModule.Cap;

        FrameTemplate _selectedTemplate;

        Templates _templates;

        public AutoFill(FrameTemplate template, IList<Module> modules, Templates templates)
        {
            _selectedTemplate = template;
            _modules = modules;
            _templates = templates;
        }

        public AutoFill(Transit transit)
        {
            _transit = transit;
            _selectedTemplate = _transit.Template;
            _modules = _transit.Modules;
            _templates = _transit.Project.Templates;
        }

        /// <summary>
        /// Returns the section count of the chosen grid and passes its rows and columns through the
        /// out values; a round frame or an empty module list gives 1 by 1. Grids are tried rows
        /// first: with 3 columns allowed the order is 1x1, 1x2, 1x3, 2x1, so the first grid that
        /// passes wins even when a later one has as many cells.
        /// </summary>
        public int CalcSections(Project project, out int resRows, out int resColumns)
        {
            resRows = resColumns = 1;
            if (_selectedTemplate.IsRound)
                return 1;
            if (_modules.Count == 0)
                return 1;

            _stubsType = project.UseTypeModule;

            var blockTemplate = _selectedTemplate.SectionTemplate.BlockTemplate;

            // For frames with rounding strength, four modules matching the inner rounding radius
            // are added to a copy of the list, so the caller's list stays as it was.
            if(_selectedTemplate.IsRoundingStrength)
            {
                _modules = new List<Module>(_modules);
                var moduleTemplate = _templates.ModuleTemplates.FirstOrDefault(x => x.RoundingRadius == _selectedTemplate.InnerRoundingRadius);
                for (int i = 0; i < 4; i++)
                    _modules.Add(new Module(moduleTemplate));
            }   

            // The loops go up to MaxRows and MaxColumns. When nothing fits, the largest grid is
            // returned, and filling it leaves modules unplaced.
            for (resRows = 1; resRows <= _selectedTemplate.MaxRows; resRows++)
            {

                for (resColumns = 1; resColumns <= _selectedTemplate.MaxColumns; resColumns++)
                {
                    // With an inner rounding radius above 20, single-row grids are skipped; for a
                    // template Index above 2, only those with an odd Index and at most 2 columns
                    // are skipped.
                    if (_selectedTemplate.InnerRoundingRadius > 20 && (_selectedTemplate.Index > 2 ? _selectedTemplate.Index % 2 == 1 && resColumns <= 2 && resRows == 1 : resRows == 1))
                        continue;

                    // Modules placed by the previous trial are reset so the next trial sees them
                    // all free.
                    unPlaceModules();
                    var tr = new Transit(project);
                    tr.SetFrame(_selectedTemplate, resRows, resColumns, _selectedTemplate.Margin.Left, _selectedTemplate.Margin.Bottom, true);

                    // The trial transit gets its own collection of the same Module objects, so
                    // stubs added by the trial stay out of _modules while placements land on the
                    // shared modules.
                    tr.Modules = new ObservableCollection<Module>(_modules);

                    var af = new AutoFill(tr);
                    af.Execute(project.UseTypeModule);
                    // A grid passes only when the trial left no module of its list unplaced and
                    // the transit reports its reserve as correct.
                    if (af.notPlacedModulesCount == 0 && tr.IsCorrectReserve)
                        return resRows * resColumns;
                }
            }
            resRows = _selectedTemplate.MaxRows;
            resColumns = _selectedTemplate.MaxColumns;
            return resRows * resColumns;
        }

        void unPlaceModules()
        {
            _modules.ForEach(x => x.UnPlace());
        }

        /// <summary>
        /// Empties the transit's placement and required components; Execute calls it first, so
        /// repeated runs start from scratch.
        /// </summary>
        public void Clear()
        {
            _transit.ClearModules();
            _transit.ResetRequiredComponents();
            _transit.NotifyChangedUnplacedModulesWithCables();
        }

        /// <summary>
        /// Returns UnableToFill at the first plain section that cannot be closed, skipping the
        /// state update and notification. Otherwise it returns Success when every module in the
        /// list is placed, or InsufficientSpace when some are left over; results of rounded
        /// sections are not checked.
        /// </summary>
        public FillResult Execute(TypeModule stubsType)
        {
            _stubsType = stubsType;
            var blockTemplate = _selectedTemplate.SectionTemplate.BlockTemplate;
            Clear();

            // arrange modules in sections
            foreach (var s in _transit.Sections.Values)
            {
                // arrange modules in rounding sections
                if (s.AngularPosition != 0)
                {
                    // fill section according to frame template internal rounding radius and section position angle value
                    fillingRoundedSection(s);
                    continue;
                }

                // The top strip of block height is left out of the area. The section width doubles
                // as sectionSizeX, so the height-minus-5 rule in getFillingModule is off here.
                if (fillRectangle(s.LeftBottom, s.SizeX, s.SizeY - blockTemplate.Height, s.SizeX))
                    continue;
                else
                    return FillResult.UnableToFill;
            }
            _transit.SetLocallyUpdatedState();
            _transit.NotifyChangedUnplacedModulesWithCables();
            return isAllModulesPlaced ? FillResult.Success : FillResult.InsufficientSpace;
        }

        // arragement of modules in rounded sections
        void fillingRoundedSection(Section section)
        {
            var height = _selectedTemplate.SectionTemplate.BlockTemplate.Height;
            double rounding = section.AngularPosition != 0 ? _selectedTemplate.InnerRoundingRadius : 0d;
            // Above a rounding of 20 the corner area is split into two strips: rounding 40 gives
            // distance 20 and rounding - distance 20. At 20 or less, distance equals the rounding
            // and the second strip has zero height.
            var distance = rounding - 20 > tolerance ? rounding / 2 : rounding;
            var sectionRadius = section.GetCornersRadiuses(rounding);
            var rectRadius = section.GetCornersRadiuses(rounding - 20 > tolerance ? distance : 0);
            // topRect is the full-width middle band between the bottom and top corner radii, also
            // less the block height; each side uses the left radius when it is non-zero and the
            // right one otherwise.
            var topRect = new DblRectangle(section.LeftBottom + new Position(0, sectionRadius.BottomLeft > tolerance ? sectionRadius.BottomLeft : sectionRadius.BottomRight),
                section.SizeX, section.SizeY - height - (sectionRadius.TopLeft > tolerance ? sectionRadius.TopLeft : sectionRadius.TopRight) - (sectionRadius.BottomLeft > tolerance ? sectionRadius.BottomLeft : sectionRadius.BottomRight));
            // bottomRect and bottomRadRect exist only for sections angular at the bottom. The
            // first is distance high and inset by both bottom radii; the second sits rounding -
            // distance up and is inset by that amount on each angular side.
            var bottomRect = section.IsAngularB ? new DblRectangle(section.LeftBottom + new Position(sectionRadius.BottomLeft, 0), section.SizeX - sectionRadius.BottomLeft - sectionRadius.BottomRight, distance) : null;
            var bottomRadRect = section.IsAngularB ? new DblRectangle(section.LeftBottom + new Position(section.IsAngularLB ? rounding - distance : 0, rounding - distance),
                section.SizeX - (section.IsAngularLB ? rounding - distance : 0) - (section.IsAngularRB ? rounding - distance : 0), rounding - distance) : null;
            // upRect and upRadRect mirror them at the top for sections angular at the top;
            // upRadRect hangs down from the section's top edge.
            var upRect = section.IsAngularT ? new DblRectangle(topRect.LeftTop + new Position(sectionRadius.TopLeft - rectRadius.TopLeft, height), section.SizeX - (sectionRadius.TopLeft + sectionRadius.TopRight) + (rectRadius.TopLeft + rectRadius.TopRight), distance) : null;
            var upRadRect = section.IsAngularT ? new DblRectangle(section.LeftTop + new Position(section.IsAngularLT ? rounding : 0, -(rounding - distance)),
                section.SizeX - (section.IsAngularLT ? rounding : 0) - (section.IsAngularRT ? rounding : 0), rounding - distance) : null;

            // Strips are filled bottom to top with the section width as sectionSizeX; null strips
            // are skipped and a strip that cannot be filled is ignored.
            new List<DblRectangle>{ bottomRect, bottomRadRect, topRect, upRect, upRadRect }.ForEach(
                ar => { if (ar != null) fillRectangle(ar, section.SizeX); }
            );
        }

        /// <summary>
        /// Fills an area row by row: the first module sets the row height, fillRow closes the rest
        /// of that row, and the call recurses on the part above. A 100 by 60 area starting with a
        /// 40 by 40 module gets a 60 wide row from x 40, then the same step on a 100 by 20 area at
        /// y 40. Returns false once no module is found, leaving modules already positioned.
        /// </summary>
        bool fillRectangle(Position leftBottom, double sizeX, double sizeY, double sectionSizeX)
        {
            var module = getFillingModule(sizeX, sizeY, sectionSizeX);
            if (module == null)
                return false;

            module.Position = leftBottom;

            if (!module.SizeX.IsEqual(sizeX) && !fillRow(leftBottom + new Position(module.SizeX, 0), sizeX - module.SizeX, module))
                return false;
            if (module.SizeY.IsEqual(sizeY))
                return true;
            return fillRectangle(leftBottom + new Position(0, module.SizeY), sizeX, sizeY - module.SizeY, sectionSizeX);
        }

        bool fillRectangle(DblRectangle rectangle, double sectionSizeX)
        {
            return fillRectangle(rectangle.LeftBottom, rectangle.SizeX, rectangle.SizeY, sectionSizeX);
        }

        /// <summary>
        /// Repeats modules of the sample's height from left to right. When less width remains than
        /// the sample's width, the rest becomes a rectangle of the sample's height filled by
        /// fillRectangle, with the row width as sectionSizeX. For a 60 wide row and a 40 wide
        /// sample, one module goes to x 40, then a 20 by 40 rectangle is filled.
        /// </summary>
        bool fillRow(Position leftBottom, double rowSizeX, Module startingModule)
        {
            var curPosX = 0.0;

            while (curPosX.IsLess(rowSizeX))
            {
                var curLeftBottom = leftBottom.X + curPosX;

                if (rowSizeX.IsLess(curPosX + startingModule.SizeX))
                {
                    return fillRectangle(new Position(curLeftBottom, leftBottom.Y), rowSizeX - curPosX, startingModule.SizeY, rowSizeX);
                }

                var module = getExactFillingModule(startingModule);
                if (module == null)
                    return false;

                module.Position = new Position(curLeftBottom, leftBottom.Y);
                curPosX += module.SizeX;
            }
            return true;
        }

        Module getFillingModule(double sizeX, double sizeY, double sectionSizeX)
        {
            // Width must match exactly or leave at least 10 free. In a strip narrower than the
            // section, heights exactly 5 under the strip height are left out, and any other height
            // up to the strip's is allowed (a taller one would never close the strip).
            bool filter(Module x) => !x.IsPlaced && x.Template.RoundingRadius == 0 &&
            ( x.SizeX.IsEqual(sizeX) || x.SizeX.IsLess(sizeX -10) ) && ( sectionSizeX > sizeX ? !(sizeY-5).IsEqual(x.SizeY) && x.SizeY.IsLessOrEqual(sizeY) : x.SizeY.IsLessOrEqual(sizeY));

            // Free modules passing the filter are ordered by narrowest operating range, and the
            // tallest of them is normally taken.
            var modules = _modules.Where(x => filter(x)).OrderBy(x => x.Template.OperatingRange.Delta);
            if (modules.Count() > 0)
            {
                var mds = modules.Where(x => x.SizeY.IsEqual(20));
                // The exception is a 40 high strip with no 40 high module but more 20 high ones
                // than sizeX/20, e.g. six for a 100 wide strip; the first 20 high one is taken so
                // two 20 high rows can fill the strip.
                if (modules.Where(x => x.SizeY.IsEqual(40)).Count() == 0 && sizeY.IsEqual(40) && mds.Count() > 0 && (sizeX/20).IsLess(mds.Count()))
                    return mds.First();
                else
                    return modules.MaxBy(x => x.SizeY);
            }

            // With no free module, the tallest module passing the same size rules, placed or not,
            // lends its template if that template allows the stub type; otherwise the template
            // store picks the largest template for the space. Sealing falls back to Cap when no
            // template is found.
            modules = _modules.Where(x => (x.SizeX.IsEqual(sizeX) || x.SizeX.IsLess(sizeX - 10) ) && (sectionSizeX > sizeX ? !(sizeY-5).IsEqual(x.SizeY) && x.SizeY.IsLessOrEqual(sizeY) : x.SizeY.IsLessOrEqual(sizeY)) && x.Template.RoundingRadius == 0).OrderBy(x => x.Template.OperatingRange.Delta);
            var module = modules.Count() > 0 ? modules.MaxBy(x => x.SizeY) : null;
            var moduleTemplate = (module != null) && ((module.Template.AvailableTypes & (int)_stubsType) != 0) ? module.Template : _templates.GetMaxModuleTemplate(sizeX, sizeY, sectionSizeX, _stubsType);
            if (moduleTemplate == null && _stubsType == TypeModule.Sealing)
                moduleTemplate = _templates.GetMaxModuleTemplate(sizeX, sizeY, sectionSizeX, TypeModule.Cap);

            if (moduleTemplate == null)
                return null;

            var m = new Module(moduleTemplate) { Type = _stubsType };
            // The stub joins _modules, so later filter passes and the placed counts include it.
            _modules.Add(m);
            return m;
        }

        Module getExactFillingModule(Module sampleModule)
        {
            // Any unplaced module of the same height and no wider than the sample is taken, since
            // the caller checked that the sample's width fits. It advances by the width it has.
            Func<Module, bool> filter = (x) => !x.IsPlaced && x.SizeY.IsEqual(sampleModule.SizeY) && x.SizeX.IsLessOrEqual(sampleModule.SizeX);

            Module module = _modules.FirstOrDefault(filter);

            if (module != null)
                return module;

            // With no free match, a stub is made from the template the store pairs with the
            // sample's template, trying Cap when Sealing has none.
            var moduleTemplate = _templates.GetExactModuleTemplate(sampleModule.Template, _stubsType);
            if (moduleTemplate == null && _stubsType == TypeModule.Sealing)
                moduleTemplate = _templates.GetExactModuleTemplate(sampleModule.Template, TypeModule.Cap);
            
            if (moduleTemplate == null)
                return null;

            module = new Module(moduleTemplate) { Type = _stubsType };
            _modules.Add(module);

            return module;
        }

        /// <summary>
        /// True also for an empty list.
        /// </summary>
        internal bool isAllModulesPlaced => _modules.FirstOrDefault(x => !x.IsPlaced) == null;

        internal int notPlacedModulesCount => _modules.Count(x => !x.IsPlaced);
    }
}
