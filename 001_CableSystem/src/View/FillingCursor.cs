/*
 * Keeps a selection of design entities on a WPF canvas, each shown as a semi-transparent red Path
 * overlay whose DataContext is the entity. It handles three mouse interactions over that
 * selection: click or Shift-click selection, rubber-band selection when nothing is selected, and
 * drag-and-drop moving of the selected entities. A separate adding mode, started by SetAddingMode,
 * fills the cursor with unplaced modules from a ModulesSource, lays them side by side around the
 * pointer, and places them into the transit on click. Init with the canvas and a TransitCtx must
 * be set before mouse events are routed here, because the context supplies screen/world
 * conversion, snapping and position checks. The context's FrameGeometry and Frame notifications
 * re-lay or reset the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.Engine;
using CS.Engine.Geometry;
using CS.UILayer;

namespace CableSystem.View
{
    public class FillingCursor : NotifyPropertyChanged
    {
        private Canvas _drawingCanvas;
        private Shape _rubberBand;
        private TransitDrawingCtx _transitCtx;
        /// <summary>
        /// World size of one module being added, taken from the first unplaced module; Size.Empty
        /// means adding mode is off, since both IsAdding flags test it.
        /// </summary>
        private Size _addingModuleSize = Size.Empty;
        private FillingType _fillingType = FillingType.Single;
        private TypeModule _typeModule = TypeModule.Cap;
        /// <summary>
        /// Element selected by the current mouse-down, remembered so that the matching mouse-up
        /// does not immediately unselect it.
        /// </summary>
        private FrameworkElement _justSelected = null;
        private ModulesSource _moduleSource = null;
        /// <summary>
        /// One overlay per selected entity, in selection order; in adding mode the index also picks
        /// the horizontal slot.
        /// </summary>
        private List<Path> _cursorElements = new List<Path>();
        private bool _isDragging;
        private Point _startPoint;
        private Point _currentPoint;
        /// <summary>
        /// True between left button down and up; OnMouseMove starts a band or a drag only while it
        /// is set.
        /// </summary>
        private bool _isDown;
        private SolidColorBrush selectFillColor = new SolidColorBrush();
        private SolidColorBrush selectBorderColor = new SolidColorBrush();
        public FillingCursor()
        {
            selectFillColor.Color = Colors.LightCoral;
            selectFillColor.Opacity = 0.5;
            selectBorderColor.Color = Colors.Red;
        }

        public void Init(Canvas drawingCanvas)
        {
            _drawingCanvas = drawingCanvas;
        }

        public TransitDrawingCtx TransitCtx
        {
            get { return _transitCtx; }
            // Subscriptions move from the old context and its Transit to the new one, so only the
            // current context triggers redraws; a non-null value must have a non-null Transit.
            set
            {
                if (_transitCtx != null)
                {
                    _transitCtx.PropertyChanged -= onViewChanged;
                    _transitCtx.Transit.PropertyChanged -= onViewChanged;
                }
                _transitCtx = value;
                if (_transitCtx != null)
                {
                    _transitCtx.PropertyChanged += onViewChanged;
                    _transitCtx.Transit.PropertyChanged += onViewChanged;
                    _transitCtx.Transit.NotifyChangedUnplacedModulesWithCables();
                }
            }
        }

        private void onViewChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A geometry change only re-lays overlays from entity positions. A frame change ends
            // adding mode and drops the selection, and ClearAdding has to run first because Clear
            // does nothing while adding mode is active.
            if (e.PropertyName == "FrameGeometry")
            {  // приближение, удаление
                recalcCursorGeometry();
            }
            else if (e.PropertyName == "Frame")
            {
                ClearAdding();
                Clear();
            }
        }

        /// <summary>
        /// Returns false for a click on the bare canvas, which also clears the selection outside
        /// adding mode. In adding mode only a click landing on an element, such as a preview
        /// overlay, places modules.
        /// </summary>
        public bool OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(_drawingCanvas);
            _isDown = true;

            if (_drawingCanvas == e.Source)
            {
                Clear();
                return false;
            }

            var element = e.Source as FrameworkElement;
            if (element == null) return false;

            if (IsAddingSealing || IsAddingStubs)
            {
                return addEntities();
            }

            processSelection(element);

            return true;
        }

        public void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Mouse-up is resolved in order: a finished drag, a finished rubber band, otherwise a
            // plain click that may unselect.
            _isDown = false;
            if (_isDragging)
            {
                if (!IsAddingStubs && !IsAddingSealing)
                    dragFinishing(false);
            }
            else if (_rubberBand != null)
            {
                finishRubberBandSelection();
            }
            else
            {
                processUnselection(e.Source as FrameworkElement);
            }
        }

        /// <summary>
        /// Outside Shift mode each click replaces the selection, and Shift-clicking an entity
        /// assigned to a section also replaces it. Non-moveable modules clear the selection without
        /// being added.
        /// </summary>
        private void processSelection(FrameworkElement element)
        {
            _justSelected = null;
            if (element == null) return;
            // Clicking an existing overlay keeps the selection so a drag can start, and leaves
            // _justSelected null so the release can unselect it.
            if (isCursorContains(element)) return;

            var fillingCtx = getFillingCtx(element);
            if (fillingCtx == null || fillingCtx.Entity == null)
            {
                Clear();
                return;
            }

            if (!isMultiSelectMode || fillingCtx.Entity.AssignedToSection)
            {
                Clear();
            }

            var module = fillingCtx.Entity as Module;
            if (module != null && !module.Template.IsMoveable)
            {
                Clear();
                return;
            }

            addCursorElement(fillingCtx.Entity);
            _justSelected = element;
        }

        /// <summary>
        /// Unselects only when the release is over an overlay that the same press did not just
        /// select. For example, clicking A selects it and the release keeps it; clicking A's
        /// overlay again and releasing without dragging clears the selection, or removes only A
        /// with Shift held.
        /// </summary>
        private void processUnselection(FrameworkElement element)
        {
            bool noProcess = element == null || !isCursorContains(element) || _justSelected != null;
            _justSelected = null;
            if (noProcess || IsAddingStubs || IsAddingSealing) return;
            var path = element as Path;
            if (path == null) return;

            if (isMultiSelectMode)
            {
                clearCursorElement(path);
                _cursorElements.Remove(path);
            }
            else
            {
                Clear();
            }
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            // In adding mode the preview follows the pointer with or without a button held.
            // Otherwise, with the button down, an empty cursor grows a rubber band and a non-empty
            // one is dragged.
            _currentPoint = Mouse.GetPosition(_drawingCanvas);
            if (IsAddingSealing || IsAddingStubs)
            {
                processAdding();
            }
            else if (_isDown)
            {
                if (isCursorEmpty)
                    processRubberBandSelection();
                else
                    processDragAndDrop();
            }
        }

        /// <summary>
        /// initAdding may leave adding mode again at once if the source has no unplaced modules for
        /// this filling and module type.
        /// </summary>
        public void SetAddingMode(ModulesSource moduleSource, FillingType fillingType, TypeModule typeModule)
        {
            _moduleSource = moduleSource;
            _fillingType = fillingType;
            _typeModule = typeModule;
            initAdding();
        }

        public void Clear()
        {
            // Ignored in adding mode so preview overlays survive background clicks and view
            // refreshes; call ClearAdding first to really clear.
            if (IsAddingSealing || IsAddingStubs) return;
            clearWithoutAddingCheck();
        }

        public void ClearSelectedModules()
        {
            // Uses the same section rule as CanDeleteSelected: nothing is removed if any selected
            // entity is assigned to a section.
            if (IsAssignedToSection) return;
            TransitCtx.Transit.ClearModules(cursorEntities);
            TransitCtx.Transit.NotifyChangedUnplacedModulesWithCables();
        }

        public void ClearAdding()
        {
            // Emptying the size and source makes both IsAdding flags false; overlays are not
            // removed here. TransitCtx must be set.
            _moduleSource = null;
            _addingModuleSize = Size.Empty;
            _isDown = false;
            _fillingType = FillingType.Single;
            resetMouseCursor();
            OnPropertyChanged("IsAddingSealing");
            OnPropertyChanged("IsAddingStubs");
            TransitCtx.Transit.NotifyChangedUnplacedModulesWithCables();
        }

        public bool HasUnplacedModulesWithCables
        {
            get { return TransitCtx != null && TransitCtx.Transit.HasUnplacedModulesWithCables; }
        }

        #region Adding

        /// <summary>
        /// _addingModuleSize is set before the overlays are created, so addCursorElement already
        /// sees adding mode. That keeps it from computing entity geometry, which would drop these
        /// unplaced modules from the cursor; recalcCursorGeometry then lays them out as rectangles.
        /// Every slot uses the first module's size.
        /// </summary>
        private void initAdding()
        {
            var modules = _moduleSource.GetUnPlacedModules(_fillingType, _typeModule, TransitCtx.Transit);
            clearWithoutAddingCheck();
            if (modules == null || modules.Count == 0)
            {
                ClearAdding();
                return;
            }
            _addingModuleSize = new Size(modules[0].SizeX, modules[0].SizeY);
            for (int i = 0; i < modules.Count; i++)
            {
                addCursorElement(modules[i]);
            }
            recalcCursorGeometry();

            OnPropertyChanged("IsAddingSealing");
            OnPropertyChanged("IsAddingStubs");
        }
        /// <summary>
        /// True, если уже запущен процесс добавления уплотнений
        /// </summary>
        public bool IsAddingSealing
        {
            get { return !_addingModuleSize.IsEmpty && _moduleSource != null && !_moduleSource.IsAddingStubs; }
        }
        /// <summary>
        /// True, если уже запущен процесс добавления заглушек
        /// </summary>
        public bool IsAddingStubs
        {
            get { return !_addingModuleSize.IsEmpty && _moduleSource != null && _moduleSource.IsAddingStubs; }
        }

        private void processAdding()
        {
            // On each pointer move the strip is re-laid, and the cursor shows Hand if the whole
            // strip may be dropped or No if not.
            if ((!IsAddingSealing && !IsAddingStubs) || isCursorEmpty) return;
            recalcCursorGeometry();
            bool allowDrop = TransitCtx.IsNewPosCorrect(addingStartLeftTop, addingTotalRightBottom);
            setMouseDropCursor(allowDrop);
        }

        private bool addEntities()
        {
            // An invalid position still returns true, so the click counts as handled but nothing
            // is placed.
            if (!TransitCtx.IsNewPosCorrect(addingStartLeftTop, addingTotalRightBottom)) return true;

            for (int i = 0; i < _cursorElements.Count; i++)
            {
                var module = _cursorElements[i].DataContext as Module;
                if (module == null) continue;
                
                // For example, with 30x20 px slots starting at (100,50), slot 2 has its left-top
                // at (160,50), and (160,70) is converted to world coordinates.
                var startPoint = getAddingLeftTop(i);
                startPoint.Y = startPoint.Y + addingElemSize.Height; // Адаптация, чтобы смена высоты производилась от левого нижнего угла модуля.
                                                                     // Это в местах подключения кабелей выглядит привычнее
                Position tempPosition = TransitCtx.ToWorld(startPoint);
                TransitCtx.Transit.SetModule(module, tempPosition);
            }
            // Reloads the remaining unplaced modules, so a session goes on click after click until
            // the source runs empty and initAdding ends it.
            initAdding();
            return true;
        }

        private Rect getAddingElementRect(int index)
        {
            return new Rect(getAddingLeftTop(index), addingElemSize);
        }

        private Point getAddingLeftTop(int index)
        {
            var start = addingStartLeftTop;
            return new Point(start.X + index * addingElemSize.Width, start.Y);
        }

        /// <summary>
        /// The strip is centred on the pointer, then each slot in turn is offered to
        /// TryAdjustFillingPos. The first slot that gets a snapped position supplies one offset for
        /// the whole strip, so slots stay contiguous; if none snaps, the strip stays centred. For
        /// example, three 30x20 slots at pointer (200,100) give base (155,90); if slot 1 at
        /// (185,90) snaps to (188,92), the strip moves by (3,2) to (158,92).
        /// </summary>
        private Point addingStartLeftTop
        {
            get
            {
                var fillingSize = new Size(addingElemSize.Width * _cursorElements.Count, addingElemSize.Height);
                var basePoint = new Point(_currentPoint.X - fillingSize.Width / 2, _currentPoint.Y - fillingSize.Height / 2);

                Vector translation = new Vector();
                for (int i = 0; i < _cursorElements.Count; i++)
                {
                    var pointTest = new Point(basePoint.X + i * addingElemSize.Width, basePoint.Y);
                    var tempRightBottom = new Point(pointTest.X + addingElemSize.Width, pointTest.Y + addingElemSize.Height);

                    var newPoint = TransitCtx.TryAdjustFillingPos(pointTest, tempRightBottom);
                    if (newPoint != null)
                    {
                        translation = newPoint.Value - pointTest;
                        break;
                    }

                }
                return new Point(basePoint.X + translation.X, basePoint.Y + translation.Y);
            }
        }

        private Point addingTotalRightBottom
        {
            // Each read of addingStartLeftTop reruns the snapping search.
            get { return new Point(addingStartLeftTop.X + totalAddingSize.Width, addingStartLeftTop.Y + totalAddingSize.Height); }
        }

        private Size totalAddingSize
        {
            get { return new Size(addingElemSize.Width * _cursorElements.Count, addingElemSize.Height); }
        }

        private Size addingElemSize
        {
            // The slot size is converted from world units at the current zoom, so the preview
            // scales with the view.
            get { return new Size(TransitCtx.ToScreen(_addingModuleSize.Width), TransitCtx.ToScreen(_addingModuleSize.Height)); }
        }

        #endregion


        #region RubberBand
        private void processRubberBandSelection()
        {
            // The rectangle is created on the first move with the button down and kept until
            // release.
            if (_rubberBand == null)
            {
                _rubberBand = new Rectangle();
                _rubberBand.Stroke = Brushes.LightCoral;
                _rubberBand.StrokeDashArray = new DoubleCollection(new double[] { 4, 2 });

                _drawingCanvas.Children.Add(_rubberBand);
            }

            // Using absolute sizes and the minimum corner keeps the size non-negative in any drag
            // direction. For example, start (50,80) and current (20,100) give left 20, top 80,
            // width 30 and height 20.
            double width = Math.Abs(_startPoint.X - _currentPoint.X);
            double height = Math.Abs(_startPoint.Y - _currentPoint.Y);
            double leftRect = Math.Min(_startPoint.X, _currentPoint.X);
            double topRect = Math.Min(_startPoint.Y, _currentPoint.Y);

            _rubberBand.Width = width;
            _rubberBand.Height = height;

            Canvas.SetLeft(_rubberBand, leftRect);
            Canvas.SetTop(_rubberBand, topRect);
        }

        /// <summary>
        /// Only reached when the press began with an empty cursor, so the entities found are added
        /// to an empty selection. Which modules count as inside is decided by GetModulesInRect.
        /// </summary>
        private void finishRubberBandSelection()
        {
            double left = Math.Min(_startPoint.X, _currentPoint.X);
            double top = Math.Min(_startPoint.Y, _currentPoint.Y);
            double right = Math.Max(_startPoint.X, _currentPoint.X);
            double bottom = Math.Max(_startPoint.Y, _currentPoint.Y);

            var entities = TransitCtx.GetModulesInRect(new Point(left, top), new Point(right, bottom));
            foreach (var entity in entities)
            {
                addCursorElement(entity);
            }

            _drawingCanvas.Children.Remove(_rubberBand);
            _rubberBand = null;
        }

        #endregion

        #region DragAndDrop

        private void processDragAndDrop()
        {
            if (!_isDragging)
            {
                // A drag begins only after the pointer moves past the system minimum drag distance
                // on either axis, so jitter during a click still counts as a click and can
                // unselect.
                if (Math.Abs(_currentPoint.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(_currentPoint.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    dragStarting();
            }

            if (_isDragging)
            {
                dragMoving();
            }
        }

        private void dragStarting()
        {
            if (isCursorEmpty) return;

            _isDragging = true;
        }

        /// <summary>
        /// During the drag only the overlays move, all sharing one transform; the entities
        /// themselves stay put until release.
        /// </summary>
        private void dragMoving()
        {
            if (!_isDragging || isCursorEmpty) return;

            bool allowDrop = false;
            TranslateTransform translation = getTranslation(out allowDrop);
            moveCursor(translation);

            setMouseDropCursor(allowDrop);
        }

        /// <summary>
        /// Callers here always pass false for cancel.
        /// </summary>
        private void dragFinishing(bool cancel)
        {
            if (!_isDragging || isCursorEmpty) return;

            if (cancel)
            {
                _isDragging = false;
                return;
            }

            _currentPoint = Mouse.GetPosition(_drawingCanvas);
            bool allowDrop = false;
            TranslateTransform translation = getTranslation(out allowDrop);

            if (allowDrop && translation != null)
            {
                // The screen offset is converted to a world offset and added to each entity. The
                // entities' change notifications then redraw the overlays through
                // onFillingChanged.
                Position ttDirDistance = TransitCtx.ToWorld(translation);

                moveCursorEntities(ttDirDistance);

                TransitCtx.Transit.SetLocallyUpdatedState();
            }
            else
            {
                // A rejected drop redraws from the unchanged positions, which also removes the
                // preview transform.
                recalcCursorGeometry();
            }

            resetMouseCursor();
            _isDragging = false;
        }

        #endregion

        /// <summary>
        /// In adding mode no geometry is set here, because the entity is not placed yet;
        /// recalcCursorGeometry sets it instead. The subscription lets the overlay follow later
        /// changes to the entity.
        /// </summary>
        private void addCursorElement(DesignEntity entity)
        {
            var path = new Path()
            {
                Fill = selectFillColor,
                Stroke = selectBorderColor,
                DataContext = entity,
                Cursor = Cursors.Hand
            };

            if (!IsAddingSealing && !IsAddingStubs)
                recalcCursorElementGeom(path);

            entity.PropertyChanged += onFillingChanged;

            _cursorElements.Add(path);
            
            _drawingCanvas.Children.Add(path);
            OnPropertyChanged("CanDeleteSelected");
        }

        /// <summary>
        /// Any property change of a selected entity redraws its overlay, or drops the overlay once
        /// the entity is no longer placed.
        /// </summary>
        private void onFillingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            recalcCursorElementGeom(getCursorElement(sender as DesignEntity));
        }

        /// <summary>
        /// Unsubscribes and detaches from the canvas but leaves the list alone, because callers
        /// iterating with List.ForEach cannot remove items during the loop.
        /// </summary>
        private void clearCursorElement(Path element)
        {
            var entity = element.DataContext as DesignEntity;
            if (entity != null)
            {
                entity.PropertyChanged -= onFillingChanged;
            }
            _drawingCanvas.Children.Remove(element);
            OnPropertyChanged("CanDeleteSelected");
        }

        private bool isCursorContains(FrameworkElement element)
        {
            return _cursorElements.FirstOrDefault(x => x == element) != null;
        }

        public bool CanDeleteSelected
        {
            // True only when at least one selected entity is placed and none is assigned to a
            // section.
            get { return isCursorPlaced && !IsAssignedToSection; }
        }

        public bool IsAssignedToSection
        {
            // Casts every DataContext directly, so each overlay must carry a DesignEntity.
            get { return _cursorElements.FirstOrDefault(x => ((DesignEntity)x.DataContext).AssignedToSection) != null; }
        }

        private Path getCursorElement(DesignEntity entity)
        {
            return _cursorElements.FirstOrDefault(x => x.DataContext == entity);
        }

        private bool isCursorEmpty { get { return _cursorElements.Count == 0; } }

        private bool isCursorPlaced
        {
            get { return _cursorElements.FirstOrDefault(x => ((DesignEntity)x.DataContext).IsPlaced) != null; }
        }

        private void moveCursor(TranslateTransform translation)
        {
            _cursorElements.ForEach(x => x.RenderTransform = translation);
        }

        private void moveCursorEntities( Position ttDirDistance)
        {
            _cursorElements.ForEach(x => moveEntity(x, ttDirDistance));
        }

        private void moveEntity(Path path, Position ttDirDistance)
        {
            var entity = path.DataContext as DesignEntity;
            if (entity == null) return;
            entity.AddPosition(ttDirDistance);
        }

        private void recalcCursorGeometry()
        {
            // A copy: recalcCursorElementGeom removes unplaced entities from _cursorElements.
            var toAfter = _cursorElements.ToList();

            for (int i = 0; i < toAfter.Count; i++)
            {
                if (IsAddingSealing || IsAddingStubs)
                    _cursorElements[i].Data = new RectangleGeometry(getAddingElementRect(i));
                else
                    recalcCursorElementGeom(toAfter[i]);
            }
        }

        /// <summary>
        /// Unplaced entities lose their overlay. Placed ones drop any drag transform and take their
        /// screen rectangle from the context.
        /// </summary>
        private void recalcCursorElementGeom(Path element)
        {
            var entity = element.DataContext as DesignEntity;
            if (entity == null) return;
            if (!entity.IsPlaced)
            {
                clearCursorElement(element);
                _cursorElements.Remove(element);
                return;
            }

            element.RenderTransform = null;
            element.Data = new RectangleGeometry(TransitCtx.GetEntityRect(entity));
        }

        /// <summary>
        /// The raw pointer offset since the press is snapped by AdjustFillingTransform and then
        /// validated. With an empty cursor it returns null and allowDrop stays false.
        /// </summary>
        private TranslateTransform getTranslation(out bool allowDrop)
        {
            allowDrop = false;
            if (_cursorElements.Count == 0) return null;

            var ttTemp = new TranslateTransform();
            ttTemp.X = _currentPoint.X - _startPoint.X;
            ttTemp.Y = _currentPoint.Y - _startPoint.Y;

            var ttDest = TransitCtx.AdjustFillingTransform(cursorEntities, ttTemp);
            allowDrop = TransitCtx.IsNewPosCorrect(cursorEntities, ttDest);

            return ttDest;
        }

        private FillingEntityDrawingCtx getFillingCtx(FrameworkElement element)
        {
            var dc = element == null ? null : element.DataContext as FillingEntityDrawingCtx;
            if (dc == null || dc.Entity == null) return null;
            return dc;
        }

        private void clearWithoutAddingCheck()
        {
            // Unsubscribe and detach first, then empty the list in one step.
            _cursorElements.ForEach(x => clearCursorElement(x));
            _cursorElements.Clear();
            OnPropertyChanged("CanDeleteSelected");
        }

        /// <summary>
        /// Entities are listed in cursor order; an overlay without a DesignEntity contributes a
        /// null entry.
        /// </summary>
        private List<DesignEntity> cursorEntities
        {
            get
            {
                var entities = new List<DesignEntity>();
                _cursorElements.ForEach(x => entities.Add(x.DataContext as DesignEntity));
                return entities;
            }
        }

        private void setMouseDropCursor(bool allowDrop)
        {
            _drawingCanvas.Cursor = allowDrop ? Cursors.Hand : Cursors.No;
            _cursorElements.ForEach(x => x.Cursor = allowDrop ? Cursors.Hand : Cursors.No);
        }

        private void resetMouseCursor()
        {
            _drawingCanvas.Cursor = null;
            _cursorElements.ForEach(x => x.Cursor = Cursors.Hand);
        }

        private bool isMultiSelectMode
        {
            // Shift is read when called: at press time for selection and at release time for
            // unselection.
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

    }
}
