using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CS.UILayer;

namespace CableSystem.View
{
    /// <summary>
    /// A dimension of the frame drawn in FrameView: the box spans from the dimension line to the
    /// measured edges. A sizer placed left of the drawing measures its height on its left side;
    /// any other measures its width along its bottom. The value is the span in model units at the
    /// zoom of the inherited TransitDrawingCtx.
    /// </summary>
    public partial class SizeView : UserControl
    {
        private const double LINE_OFFSET = 16;
        private const double TICK = 4;

        public SizeView()
        {
            InitializeComponent();
        }

        private bool isVertical { get { return Canvas.GetLeft(this) < 0; } }

        /// <summary>
        /// A sizer that FrameView hasn't sized (a round frame without flange) stays blank.
        /// </summary>
        private bool isSized { get { return !double.IsNaN(Width) && !double.IsNaN(Height); } }

        private void onSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var ctx = DataContext as TransitDrawingCtx;
            bool vertical = isVertical;
            double span = vertical ? ActualHeight : ActualWidth;
            valueText.Text = ctx == null || !isSized ? string.Empty : Math.Round(span / ctx.ViewZoom, 1).ToString("0.#");
            valueText.LayoutTransform = vertical ? new RotateTransform(-90) : null;
            valueText.HorizontalAlignment = vertical ? HorizontalAlignment.Left : HorizontalAlignment.Center;
            valueText.VerticalAlignment = vertical ? VerticalAlignment.Center : VerticalAlignment.Bottom;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.Black, 1);
            double w = ActualWidth, h = ActualHeight;
            if (!isSized)
                return;
            if (isVertical)
            {
                // Extension lines along the top and bottom, the dimension line near the left side.
                dc.DrawLine(pen, new Point(LINE_OFFSET - TICK, 0), new Point(w, 0));
                dc.DrawLine(pen, new Point(LINE_OFFSET - TICK, h), new Point(w, h));
                dc.DrawLine(pen, new Point(LINE_OFFSET, 0), new Point(LINE_OFFSET, h));
                drawTick(dc, pen, new Point(LINE_OFFSET, 0));
                drawTick(dc, pen, new Point(LINE_OFFSET, h));
            }
            else
            {
                dc.DrawLine(pen, new Point(0, 0), new Point(0, h - LINE_OFFSET + TICK));
                dc.DrawLine(pen, new Point(w, 0), new Point(w, h - LINE_OFFSET + TICK));
                dc.DrawLine(pen, new Point(0, h - LINE_OFFSET), new Point(w, h - LINE_OFFSET));
                drawTick(dc, pen, new Point(0, h - LINE_OFFSET));
                drawTick(dc, pen, new Point(w, h - LINE_OFFSET));
            }
        }

        private static void drawTick(DrawingContext dc, Pen pen, Point at)
        {
            dc.DrawLine(pen, new Point(at.X - TICK, at.Y + TICK), new Point(at.X + TICK, at.Y - TICK));
        }
    }
}
