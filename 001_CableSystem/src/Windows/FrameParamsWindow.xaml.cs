/*
 * Edits the frame of a transit through a WindowContext built from the catalogue in
 * MainContext.Instance: a new transit takes the first template's defaults, an existing one takes
 * its own values. Choosing a template makes the context reload the flange margins and the frame
 * materials of that template's kind. OK checks the row and column counts against the template and,
 * for an existing transit, the flange against its assembly. Only then does it set DialogResult
 * true, and the caller reads the values back through DataCtx.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.UILayer;
using Res = CableSystem.Properties.Resources;

namespace CableSystem.Windows
{
    /// <summary>
    /// Frame of a new transit, or of a transit to change. The caller reads the WindowContext back
    /// after DialogResult true.
    /// </summary>
    public partial class FrameParamsWindow : Window
    {
        private Transit _transit;

        public FrameParamsWindow() : this(null)
        {
        }

        public FrameParamsWindow(Transit transit)
        {
            _transit = transit;
            // The template list must not be empty, because a new transit uses templates[0].
            var templates = MainContext.Instance.Templates.FrameTemplates;
            var dataCtx = new WindowContext
            {
                Templates = templates,
                AnchorsMaterials = MainContext.Instance.GetFrameMaterials((int)ProductType.Anchor),
                BlocksMaterials = MainContext.Instance.GetFrameMaterials((int)ProductType.Block)
            };
            // A new transit starts as the first template's single section with its own flange.
            dataCtx.SelectedTemplate = transit == null ? templates[0] : transit.Template;
            // The transit's own values are copied after SelectedTemplate is set, because that
            // setter overwrites MarginX, MarginY and possibly SelFrameMaterial with the template's
            // defaults.
            if (transit != null)
            {
                dataCtx.Rows = transit.Rows;
                dataCtx.Columns = transit.Columns;
                dataCtx.MarginX = transit.Margin.Left;
                dataCtx.MarginY = transit.Margin.Bottom;
                dataCtx.IsFlangeHoles = transit.IsFlangeHoles;
                // A transit without a frame material keeps the default that the template choice
                // has just picked.
                dataCtx.SelFrameMaterial = transit.FrameMaterial ?? dataCtx.SelFrameMaterial;
            }
            // A new transit, or one without anchor or block material, gets the catalogue default,
            // which is null when no material is marked as default.
            dataCtx.SelAnchorsMaterial = transit?.AnchorsMaterial ?? WindowContext.DefaultMaterial(dataCtx.AnchorsMaterials, ProductType.Anchor);
            dataCtx.SelBlocksMaterial = transit?.BlocksMaterial ?? WindowContext.DefaultMaterial(dataCtx.BlocksMaterials, ProductType.Block);

            // The context is filled completely before InitializeComponent builds the controls.
            this.DataContext = dataCtx;
            InitializeComponent();
        }

        public WindowContext DataCtx => (WindowContext)DataContext;

        private void onOkClick(object sender, RoutedEventArgs e)
        {
            // Enter leaves the focus in a box; taking it commits the box's binding first.
            ((UIElement)sender).Focus();
            var template = DataCtx.SelectedTemplate;
            // Both counts must lie between 1 and the template's maximum, inclusive; for example,
            // with MaxRows 3, a value of 4 or 0 is rejected and the window stays open.
            if (DataCtx.Rows < 1 || DataCtx.Rows > template.MaxRows || DataCtx.Columns < 1 || DataCtx.Columns > template.MaxColumns)
            {
                MessageBox.Show(Res.WARNING_CORRECT_NUM_ROWS_AND_COLUMNS, Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only a transit with an assembly can reject a flange; a new one has none yet.
            if (_transit != null && !_transit.IsCorrectFlangeForAssembly(DataCtx.MarginX, DataCtx.MarginY))
            {
                MessageBox.Show(Res.ERROR_INCORRECT_FLANGE, Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void onCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public class WindowContext : NotifyPropertyChanged
        {
            private FrameTemplate _selectedTemplate;
            /// <summary>
            /// Rows and columns start at 1, the smallest count that OK accepts.
            /// </summary>
            private int _rows = 1;
            private int _columns = 1;
            private decimal _marginX;
            private decimal _marginY;
            private IList<Material> _frameMaterials;
            private Material _selFrameMaterial;

            public IList<FrameTemplate> Templates { get; set; }

            /// <summary>
            /// A new template brings its own flange and the frame materials of its kind; the frame
            /// material is kept when the new kind has it too.
            /// </summary>
            public FrameTemplate SelectedTemplate
            {
                get { return _selectedTemplate; }
                set
                {
                    // Selecting the same template again changes nothing, so margins the user has
                    // edited survive; a null template leaves everything as it is.
                    if (!SetField(ref _selectedTemplate, value) || value == null)
                        return;
                    MarginX = value.Margin.Left;
                    MarginY = value.Margin.Bottom;
                    FrameMaterials = MainContext.Instance.GetFrameMaterials((int)value.FrameType);
                    // The initial null SelFrameMaterial is not in the list, so the first template
                    // selection always sets the default.
                    if (!FrameMaterials.Contains(SelFrameMaterial))
                        SelFrameMaterial = DefaultMaterial(FrameMaterials, value.FrameType);
                }
            }

            public int Rows
            {
                get { return _rows; }
                set { SetField(ref _rows, value); }
            }

            public int Columns
            {
                get { return _columns; }
                set { SetField(ref _columns, value); }
            }

            public decimal MarginX
            {
                get { return _marginX; }
                set { SetField(ref _marginX, value); }
            }

            public decimal MarginY
            {
                get { return _marginY; }
                set { SetField(ref _marginY, value); }
            }

            /// <summary>
            /// A plain property, so changing it raises no PropertyChanged.
            /// </summary>
            public bool IsFlangeHoles { get; set; } = true;

            public IList<Material> FrameMaterials
            {
                get { return _frameMaterials; }
                private set { SetField(ref _frameMaterials, value); }
            }

            public Material SelFrameMaterial
            {
                get { return _selFrameMaterial; }
                set { SetField(ref _selFrameMaterial, value); }
            }

            public IList<Material> AnchorsMaterials { get; set; }
            public Material SelAnchorsMaterial { get; set; }
            public IList<Material> BlocksMaterials { get; set; }
            public Material SelBlocksMaterial { get; set; }

            /// <summary>
            /// The material the catalogue marks as default for the product, if any.
            /// </summary>
            public static Material DefaultMaterial(IList<Material> materials, ProductType product)
            {
                // DefaultProducts is a bit set; a material qualifies when the bit of product is
                // set in it, and the first such material wins.
                return materials.FirstOrDefault(x => (x.DefaultProducts & (int)product) != 0);
            }
        }
    }
}
