/*
 * Draws a transit's frame on a canvas and lays out the dimension markers around it to match the
 * canvas's current scale. When the DataContext becomes a TransitDrawingCtx with a transit, the
 * canvas is cleared and refilled by that context. Each size change of the viewbox then repositions
 * the markers. Rectangular templates convert model sizes through the context's ToScreen, while
 * round ones use a scale taken from the canvas height, which also sets the StrokeFix resource.
 * Both event handlers read the transit through the private transit property and return early when
 * it is null.
 */
using CS.BusinessLayer.Model;
using CS.UILayer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CableSystem.View
{
    /// <summary>
    /// Interaction logic for FrameView.xaml
    /// </summary>
    public partial class FrameView : UserControl
    {
        /// <summary>
        /// Fixed screen-pixel offsets used only by the flanged round layout: X widens the section
        /// left marker and Y deepens the section bottom marker beyond the on-screen margins.
        /// </summary>
        private System.Drawing.Point _canvasOffset = new System.Drawing.Point(35, 40);
        public FrameView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the drawing on every DataContext change, passing no parent container to
        /// AddGraphic; clearing first keeps shapes of the previous transit off the canvas.
        /// </summary>
        private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctx = this.DataContext as TransitDrawingCtx;
            if (ctx == null)
                return;

            if (transit == null)
                return;

            drawingCanvas.Children.Clear();
            ctx.AddGraphic(drawingCanvas, null);
        }

        /// <summary>
        /// Marker positions are in screen pixels, so they are recomputed for every new viewbox
        /// size.
        /// </summary>
        private void onViewboxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (transit == null)
                return;

            // Rectangular frames return before StrokeFix is set, so the resource keeps whatever
            // value it had.
            if(transit.Template.IsRectangle)
            {
                resizeSizeBoxesRectFrame();
                return;
            }

            // The scale is screen pixels per model unit. For example, a canvas 400 high with
            // Height 200 gives sf 2. A zero Height gives infinity, which hides the markers and
            // leaves StrokeFix as it was.
            double sf = drawingCanvas.ActualHeight / (double)transit.Height;
            resizeSizeBoxesRound(sf);

            // StrokeFix holds the inverse of the scale, for example 0.5 for sf 2.
            if (!double.IsInfinity(sf))
                Resources["StrokeFix"] = 1/sf;
        }

        /// <summary>
        /// Positions the markers of a round frame from sf, screen pixels per model unit; a missing
        /// or foreign DataContext, or a scale that is not positive and finite, hides the whole
        /// SizeCanvas instead.
        /// </summary>
        private void resizeSizeBoxesRound(double sf)
        {
            // |--------------------|
            // |                    | - frame left sizer
            // | -------------------| - section left sizer
            // |_| ___________|_|___|_ - section bottom sizer and frame bottom sizer
            // |_________________|_____ - frame bottom sizer

            if (this.DataContext == null || !(this.DataContext is TransitDrawingCtx) || sf <= 0 || double.IsInfinity(sf))
            {
                SizeCanvas.Visibility = Visibility.Hidden;
                return;
            }
            SizeCanvas.Visibility = Visibility.Visible;
            var sectionTmpl = transit.Template.SectionTemplate;
            var transitCtx = (TransitDrawingCtx)this.DataContext;

            // The size canvas covers exactly the scaled frame, so markers given negative left or
            // bottom positions reach outside it.
            SizeCanvas.Height = (double)transit.Height * sf;
            SizeCanvas.Width = (double)transit.Width * sf;
            double markW = (double)transit.Margin.Left;
            // Flanged frames get an outer band of 80 pixels instead of 40, leaving room for the
            // section markers.
            int frameMarkW = transit.Template.RoundHasFlange ? 80 : 40;
            Canvas.SetLeft(FrameLeftSizer, -frameMarkW);
            // The marker starts frameMarkW pixels left of the frame and ends at the scaled left
            // margin: with a flange, Margin.Left 10 and sf 2 it spans -80 to 20.
            FrameLeftSizer.Width = frameMarkW + markW * sf;
            FrameLeftSizer.Height = (double)transit.Height * sf;
            // The bottom marker starts frameMarkW - 10 pixels below the frame and its height adds
            // the same markW * sf, so with the numbers above it spans -70 to 20 from the bottom.
            Canvas.SetBottom(FrameBottomSizer, -frameMarkW + 10);
            FrameBottomSizer.Width = (double)transit.Width * sf;
            FrameBottomSizer.Height = frameMarkW - 10 + markW * sf;

            // Without a flange the section markers are not repositioned.
            if(!transit.Template.RoundHasFlange)
                return;

            double sectionMargin = (double)transit.Margin.Left * sf;
            double sectionBottomMargin = (double)transit.Margin.Bottom * sf;

            double topMargin = sectionBottomMargin + _canvasOffset.Y;
            double leftMargin = sectionMargin + _canvasOffset.X;

            // Left works out to -_canvasOffset.X every time, so the marker runs from 35 pixels
            // left of the frame to the section's left edge; with Margin.Left 10 and sf 2 that is
            // -35 to 20.
            Canvas.SetLeft(SectionLeftSizer, sectionMargin - leftMargin);
            Canvas.SetBottom(SectionLeftSizer, sectionBottomMargin);
            SectionLeftSizer.Width = leftMargin;
            SectionLeftSizer.Height = (double)sectionTmpl.Height * sf;

            Canvas.SetLeft(SectionBottomSizer, sectionMargin);
            // Likewise the bottom works out to -_canvasOffset.Y and the height reaches up to the
            // section's bottom edge at sectionBottomMargin.
            Canvas.SetBottom(SectionBottomSizer, sectionBottomMargin - topMargin);
            SectionBottomSizer.Width = (double)sectionTmpl.Width * sf;
            SectionBottomSizer.Height = topMargin;

        }

        /// <summary>
        /// Positions the markers of a rectangular frame, converting model sizes with the context's
        /// ToScreen rather than a local scale, and hides the SizeCanvas when the DataContext is not
        /// a TransitDrawingCtx.
        /// </summary>
        private void resizeSizeBoxesRectFrame()
        {
            // |_|__________________|_|_ - packing left sizer and section bottom sizer
            // | |                  | | - packing left sizer and frame left sizer
            // | |____________________| - section left sizer
            // |_|_________________|__|_ - packing bottom sizer and frame bottom sizer

            if (this.DataContext == null || !(this.DataContext is TransitDrawingCtx))
            {
                SizeCanvas.Visibility = Visibility.Hidden;
                return;
            }
            SizeCanvas.Visibility = Visibility.Visible;
            var transitCtx = (TransitDrawingCtx)this.DataContext;
            var transit = transitCtx.Transit;
            var sectionTmpl = transit.Template.SectionTemplate;

            SizeCanvas.Height = transitCtx.ToScreen(transit.Height);
            SizeCanvas.Width = transitCtx.ToScreen(transit.Width);

            bool isStrength = transit.Template.IsStrength;
            Canvas.SetLeft(FrameLeftSizer, -80);
            // As for round frames, the markers reach past the frame edge by the on-screen frame
            // margin.
            FrameLeftSizer.Width = 80 + transitCtx.ToScreen(transit.Margin.Left);
            FrameLeftSizer.Height = transitCtx.ToScreen(transit.Height);
            // The marker starts 70 pixels below the frame and its height adds the on-screen bottom
            // margin, so its top lines up with the inner edge of that margin.
            Canvas.SetBottom(FrameBottomSizer, -70);
            FrameBottomSizer.Width = transitCtx.ToScreen(transit.Width);
            FrameBottomSizer.Height = 70 + transitCtx.ToScreen(transit.Margin.Bottom);

            double sectionMargin = transitCtx.ToScreen(transit.Margin.Left);
            double sectionBottomMargin = transitCtx.ToScreen(transit.Margin.Bottom);

            double sectionSizeMargin = sectionBottomMargin + 40 /*40 - module frame width*/;

            // The packing and section left markers both end at the section's left edge but start
            // 25 and 50 pixels left of the frame, so their outer ends are staggered.
            Canvas.SetLeft(PackingLeftSizer, -25);
            Canvas.SetBottom(PackingLeftSizer, sectionBottomMargin);
            PackingLeftSizer.Width = sectionMargin + 25;
            PackingLeftSizer.Height = transitCtx.ToScreen(sectionTmpl.PackingHeight);

            Canvas.SetLeft(SectionLeftSizer, -50);
            Canvas.SetBottom(SectionLeftSizer, sectionBottomMargin);
            SectionLeftSizer.Width = sectionMargin + 50;
            SectionLeftSizer.Height = transitCtx.ToScreen(sectionTmpl.Height);

            Canvas.SetLeft(SectionBottomSizer, sectionMargin);
            // The bottom works out to -40 and the height reaches up to sectionBottomMargin, the
            // section's bottom edge.
            Canvas.SetBottom(SectionBottomSizer, sectionBottomMargin - sectionSizeMargin);
            SectionBottomSizer.Width = transitCtx.ToScreen(sectionTmpl.Width);
            SectionBottomSizer.Height = sectionSizeMargin;
        }

        /// <summary>
        /// Yields the transit of a TransitDrawingCtx DataContext and null for any other or missing
        /// DataContext.
        /// </summary>
        private Transit transit
        {
            get
            {
                if (this.DataContext == null || !(this.DataContext is TransitDrawingCtx))
                    return null;

                return ((TransitDrawingCtx)this.DataContext).Transit;
            }
        }
    }
}
