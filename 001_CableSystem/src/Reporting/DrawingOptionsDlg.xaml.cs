/*
 * Shows a dialog for choosing a drawing frame from a fixed list before a drawing starts. The
 * constructor binds a WindowContext that holds the list and the current choice, which starts at
 * the first frame. After ShowDialog returns, callers read the chosen frame through DrawingCtx.
 * Start sets DialogResult to true and Cancel sets it to false.
 */
using CS.DataLayer.Drawings;
using System.Collections.Generic;
using System.Windows;

namespace CableSystem.Reporting
{
    public partial class DrawingOptionsDlg : Window
    {
        /// <summary>
        /// Shared static list: each entry pairs a localized caption with a frame file name and a
        /// flag. Only the A4 horizontal entry sets the flag to true.
        /// </summary>
        public static IList<DrawingFrame> DRAWING_FRAMES = new List<DrawingFrame>()
        {
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A4_VERT, "a4_v.dxf", false),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A4_HOR, "a4_h.dxf", true),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A3_VERT, "a3_v.dxf", false),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A3_HOR, "a3_h.dxf", false),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A2_VERT, "a2_v.dxf", false),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A2_HOR, "a2_h.dxf", false),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A1_VERT, "a1_v.dxf", false),
            new DrawingFrame(Properties.Resources.DRAWING_FRAME_A1_HOR, "a1_h.dxf", false)
        };
  
        public DrawingOptionsDlg() {
            DataContext = new WindowContext {
                DrawingFrames = DRAWING_FRAMES,
                SelectedFrame = DRAWING_FRAMES[0],
            };
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext back to WindowContext, so it fails if something replaces DataContext
        /// with another type.
        /// </summary>
        public WindowContext DrawingCtx {
            get { return (WindowContext)DataContext; }
        }

        private void onStartDrawingClick(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window, and ShowDialog returns this value.
            DialogResult = true;
        }

        private void onCancelClick(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        public class WindowContext {
            public IList<DrawingFrame> DrawingFrames {get;set;}
            public DrawingFrame SelectedFrame { get; set; }
        }
    }
}
