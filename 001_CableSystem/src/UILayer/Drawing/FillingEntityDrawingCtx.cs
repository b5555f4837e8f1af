using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;

namespace CS.UILayer
{
    /// <summary>
    /// The shape of one filling entity (a block, or a module in ModuleDrawingCtx). The shape's
    /// DataContext is this context, which is how FillingCursor and TransitView find the entity
    /// under the mouse.
    /// </summary>
    public class FillingEntityDrawingCtx
    {
        protected readonly TransitDrawingCtx _transitCtx;

        public FillingEntityDrawingCtx(TransitDrawingCtx transitCtx, DesignEntity entity)
        {
            _transitCtx = transitCtx;
            Entity = entity;
            Shape = new Path { DataContext = this, Stroke = Brushes.Black };
            Shape.SetResourceReference(System.Windows.Shapes.Shape.StrokeThicknessProperty, TransitDrawingCtx.STROKE_FIX);
            Entity.PropertyChanged += onEntityChanged;
        }

        public DesignEntity Entity { get; }

        internal Path Shape { get; }

        internal virtual IEnumerable<UIElement> Elements { get { yield return Shape; } }

        internal void Detach()
        {
            Entity.PropertyChanged -= onEntityChanged;
        }

        private void onEntityChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Follows the entity: hidden while unplaced, else its outline with rounded corners and its
        /// details at the current zoom.
        /// </summary>
        internal virtual void Update()
        {
            Shape.Visibility = Entity.IsPlaced ? Visibility.Visible : Visibility.Collapsed;
            if (!Entity.IsPlaced)
                return;
            // A group fills even-odd, so details drawn inside the outline show as openings.
            var geometry = new GeometryGroup();
            geometry.Children.Add(TransitDrawingCtx.RoundedRect(_transitCtx.GetEntityRect(Entity), _transitCtx.ToScreen(Entity.Corners)));
            AddDetails(geometry);
            Shape.Data = geometry;
            Shape.Fill = Fill;
        }

        protected virtual Brush Fill { get { return Brushes.SlateGray; } }

        /// <summary>
        /// A block shows its bolts, each drawn along the template's bolt outline.
        /// </summary>
        protected virtual void AddDetails(GeometryGroup geometry)
        {
            var block = Entity as Block;
            if (block == null)
                return;
            var border = block.Template.BoltBorder;
            foreach (var center in block.BoltsCenters)
            {
                var figure = new PathFigure { StartPoint = _transitCtx.ToScreen(center + border[0]), IsClosed = true };
                for (int i = 1; i < border.Count; i++)
                    figure.Segments.Add(new LineSegment(_transitCtx.ToScreen(center + border[i]), true));
                geometry.Children.Add(new PathGeometry(new[] { figure }));
            }
        }
    }
}
