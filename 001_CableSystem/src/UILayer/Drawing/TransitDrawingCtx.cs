using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.Engine.Geometry;

namespace CS.UILayer
{
    /// <summary>
    /// Draws a transit on a canvas and converts between screen points (Y down) and model positions
    /// (Y up). Placing, selecting and dragging go through the transit's own checks.
    /// </summary>
    public class TransitDrawingCtx : NotifyPropertyChanged
    {
        /// <summary>
        /// Resource that FrameView sets to keep lines thin when its Viewbox enlarges a round frame.
        /// </summary>
        internal const string STROKE_FIX = "StrokeFix";
        private const double VIEW_MARGIN = 20;
        private const int ROUND_FRAME_HOLES = 8;

        private Canvas _canvas;
        private FrameworkElement _container;
        private double _zoom = 1;
        private Vector _offset;
        private bool _redrawPending;
        private readonly List<UIElement> _elements = new List<UIElement>();
        private readonly List<FillingEntityDrawingCtx> _fillings = new List<FillingEntityDrawingCtx>();

        public TransitDrawingCtx(Transit transit)
        {
            Transit = transit;
        }

        public Transit Transit { get; }

        /// <summary>
        /// Set for specification pages: modules then carry their short names in this language.
        /// </summary>
        public Language Language { get; internal set; }

        /// <summary>
        /// Screen units per model millimetre.
        /// </summary>
        public double ViewZoom { get { return _zoom; } }

        /// <summary>
        /// Draws the transit on the canvas and keeps it drawn while the transit changes. With a
        /// container the drawing fits the canvas and follows the container's size; without one the
        /// canvas takes the transit's size at the transit's own zoom (FrameView in a Viewbox).
        /// </summary>
        public void AddGraphic(Canvas canvas, FrameworkElement container)
        {
            detach();
            _canvas = canvas;
            _container = container;
            Transit.PropertyChanged += onTransitChanged;
            Transit.Modules.CollectionChanged += onFillingsChanged;
            Transit.Blocks.CollectionChanged += onFillingsChanged;
            if (_container != null)
                _container.SizeChanged += onContainerSizeChanged;
            calcZoom();
            draw();
        }

        #region Screen and model

        public double ToScreen(double length)
        {
            return length * _zoom;
        }

        public double ToScreen(decimal length)
        {
            return (double)length * _zoom;
        }

        internal Point ToScreen(Position pos)
        {
            return new Point(_offset.X + (pos.X - Transit.LeftBottom.X) * _zoom, _offset.Y + (Transit.LeftBottom.Y + Transit.SizeY - pos.Y) * _zoom);
        }

        internal CornerRadius ToScreen(CornerRadius r)
        {
            return new CornerRadius(r.TopLeft * _zoom, r.TopRight * _zoom, r.BottomRight * _zoom, r.BottomLeft * _zoom);
        }

        public Position ToWorld(Point point)
        {
            return new Position(Transit.LeftBottom.X + (point.X - _offset.X) / _zoom, Transit.LeftBottom.Y + Transit.SizeY - (point.Y - _offset.Y) / _zoom);
        }

        /// <summary>
        /// A screen offset as a model direction.
        /// </summary>
        public Position ToWorld(TranslateTransform translation)
        {
            return new Position(translation.X / _zoom, -translation.Y / _zoom);
        }

        public Rect GetEntityRect(DesignEntity entity)
        {
            return new Rect(ToScreen(entity.LeftTop), ToScreen(entity.RightBottom));
        }

        #endregion

        #region Placing, selecting, dragging

        /// <summary>
        /// The left top corner of the screen rectangle snapped into a section's cells, or null when
        /// the rectangle is near no section.
        /// </summary>
        public Point? TryAdjustFillingPos(Point leftTop, Point rightBottom)
        {
            var pos = Transit.TryAdjustFillingPos(ToWorld(new Point(leftTop.X, rightBottom.Y)), ToWorld(new Point(rightBottom.X, leftTop.Y)));
            if (pos == null)
                return null;
            var leftBottom = ToScreen(pos);
            return new Point(leftBottom.X, leftBottom.Y - (rightBottom.Y - leftTop.Y));
        }

        public bool IsNewPosCorrect(Point leftTop, Point rightBottom)
        {
            return Transit.CheckPosCorrect(ToWorld(new Point(leftTop.X, rightBottom.Y)), ToWorld(new Point(rightBottom.X, leftTop.Y)));
        }

        /// <summary>
        /// Every entity may be moved by the translation; the moved entities don't block each other.
        /// </summary>
        public bool IsNewPosCorrect(List<DesignEntity> entities, TranslateTransform translation)
        {
            if (translation == null)
                return false;
            var dir = ToWorld(translation);
            return entities.All(x => Transit.CheckPosCorrect(x, dir, entities));
        }

        /// <summary>
        /// The translation snapped by the first entity that lands in a section; unchanged when none
        /// does.
        /// </summary>
        public TranslateTransform AdjustFillingTransform(List<DesignEntity> entities, TranslateTransform translation)
        {
            var dir = ToWorld(translation);
            foreach (var entity in entities)
            {
                var adjusted = Transit.TryAdjustFillingTranslate(entity, dir);
                if (adjusted != null)
                    return new TranslateTransform(ToScreen(adjusted.X), -ToScreen(adjusted.Y));
            }
            return translation;
        }

        /// <summary>
        /// Placed movable modules lying wholly in the screen rectangle.
        /// </summary>
        public List<DesignEntity> GetModulesInRect(Point leftTop, Point rightBottom)
        {
            var worldLeftTop = ToWorld(leftTop);
            var worldRightBottom = ToWorld(rightBottom);
            return Transit.Modules
                .Where(x => x.IsPlaced && x.Template.IsMoveable && x.IsContainingInRect(worldLeftTop, worldRightBottom))
                .Cast<DesignEntity>().ToList();
        }

        #endregion

        #region Drawing

        private void calcZoom()
        {
            if (_container == null)
            {
                _zoom = Transit.FrameZoomCoeff;
                _offset = new Vector();
                _canvas.Width = ToScreen(Transit.SizeX);
                _canvas.Height = ToScreen(Transit.SizeY);
                return;
            }
            // Before the first layout the canvas has no size; the zoom is kept until SizeChanged.
            double width = _canvas.ActualWidth, height = _canvas.ActualHeight;
            double zoom = Math.Min((width - 2 * VIEW_MARGIN) / Transit.SizeX, (height - 2 * VIEW_MARGIN) / Transit.SizeY);
            if (!(zoom > 0) || double.IsInfinity(zoom))
                return;
            _zoom = zoom;
            _offset = new Vector((width - Transit.SizeX * zoom) / 2, (height - Transit.SizeY * zoom) / 2);
        }

        private void draw()
        {
            _elements.ForEach(x => _canvas.Children.Remove(x));
            _elements.Clear();
            _fillings.ForEach(x => x.Detach());
            _fillings.Clear();

            var template = Transit.Template;
            var frameRect = GetEntityRect(Transit);
            if (template.IsRound)
            {
                addShape(new EllipseGeometry(frameRect), Brushes.LightSteelBlue);
                var m = Transit.Margin;
                var opening = new Rect(frameRect.X + ToScreen(m.Left), frameRect.Y + ToScreen(m.Top),
                    Math.Max(0, frameRect.Width - ToScreen(m.Left + m.Right)), Math.Max(0, frameRect.Height - ToScreen(m.Top + m.Bottom)));
                addShape(new EllipseGeometry(opening), Brushes.White);
            }
            else
                addShape(RoundedRect(frameRect, new CornerRadius(ToScreen((double)template.OuterRoundingRadius))), Brushes.LightSteelBlue);

            foreach (var section in Transit.Sections.Values)
                addShape(RoundedRect(GetEntityRect(section), ToScreen(section.GetCornersRadiuses(template.InnerRoundingRadius))), Brushes.White);

            // Rectangular frames get a hole at every gap between sections, round ones a ring.
            int holesNo = template.IsNormal ? Transit.Columns - 1 : (template.IsRound ? ROUND_FRAME_HOLES : 0);
            foreach (var hole in Transit.GetHoles(holesNo, Transit.Rows - 1))
                addShape(new EllipseGeometry(GetEntityRect(hole)), Brushes.White);

            foreach (var block in Transit.Blocks)
                addFilling(new FillingEntityDrawingCtx(this, block));
            foreach (var module in Transit.Modules)
                addFilling(new ModuleDrawingCtx(this, module));
        }

        private void addShape(Geometry geometry, Brush fill)
        {
            var path = new Path { Data = geometry, Fill = fill, Stroke = Brushes.Black };
            path.SetResourceReference(Shape.StrokeThicknessProperty, STROKE_FIX);
            addElement(path);
        }

        private void addFilling(FillingEntityDrawingCtx ctx)
        {
            ctx.Update();
            _fillings.Add(ctx);
            foreach (var element in ctx.Elements)
                addElement(element);
        }

        private void addElement(UIElement element)
        {
            // The drawing stays under the shapes that FillingCursor adds on top.
            _canvas.Children.Insert(_elements.Count, element);
            _elements.Add(element);
        }

        /// <summary>
        /// A rectangle whose corners are rounded by the given radii (zero gives a sharp corner).
        /// </summary>
        internal static Geometry RoundedRect(Rect rect, CornerRadius radius)
        {
            double max = Math.Min(rect.Width, rect.Height);
            double tl = Math.Min(radius.TopLeft, max), tr = Math.Min(radius.TopRight, max);
            double br = Math.Min(radius.BottomRight, max), bl = Math.Min(radius.BottomLeft, max);
            var figure = new PathFigure { StartPoint = new Point(rect.Left + tl, rect.Top), IsClosed = true };
            addCorner(figure, new Point(rect.Right - tr, rect.Top), new Point(rect.Right, rect.Top + tr), tr);
            addCorner(figure, new Point(rect.Right, rect.Bottom - br), new Point(rect.Right - br, rect.Bottom), br);
            addCorner(figure, new Point(rect.Left + bl, rect.Bottom), new Point(rect.Left, rect.Bottom - bl), bl);
            addCorner(figure, new Point(rect.Left, rect.Top + tl), new Point(rect.Left + tl, rect.Top), tl);
            return new PathGeometry(new[] { figure });
        }

        private static void addCorner(PathFigure figure, Point lineEnd, Point arcEnd, double radius)
        {
            figure.Segments.Add(new LineSegment(lineEnd, true));
            if (radius > 0)
                figure.Segments.Add(new ArcSegment(arcEnd, new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));
        }

        #endregion

        #region Changes

        /// <summary>
        /// A view that shows another context now leaves this one behind: it stops following the
        /// transit.
        /// </summary>
        private bool isShown()
        {
            if (_canvas != null && _canvas.DataContext == this)
                return true;
            detach();
            return false;
        }

        private void detach()
        {
            if (_canvas == null)
                return;
            Transit.PropertyChanged -= onTransitChanged;
            Transit.Modules.CollectionChanged -= onFillingsChanged;
            Transit.Blocks.CollectionChanged -= onFillingsChanged;
            if (_container != null)
                _container.SizeChanged -= onContainerSizeChanged;
            _fillings.ForEach(x => x.Detach());
            _fillings.Clear();
            _elements.Clear();
            _canvas = null;
        }

        private void onTransitChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!isShown())
                return;
            if (e.PropertyName == "Frame")
            {
                calcZoom();
                draw();
                OnPropertyChanged("Frame");
            }
            else if (e.PropertyName == "IsFlangeHoles")
                scheduleRedraw();
        }

        private void onFillingsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isShown())
                scheduleRedraw();
        }

        private void onContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!isShown())
                return;
            calcZoom();
            draw();
            OnPropertyChanged("FrameGeometry");
        }

        /// <summary>
        /// A batch of collection changes (a row placed, a frame rebuilt) is drawn once, after it.
        /// </summary>
        private void scheduleRedraw()
        {
            if (_redrawPending)
                return;
            _redrawPending = true;
            _canvas.Dispatcher.BeginInvoke(new Action(() =>
            {
                _redrawPending = false;
                if (isShown())
                    draw();
            }));
        }

        #endregion
    }
}
