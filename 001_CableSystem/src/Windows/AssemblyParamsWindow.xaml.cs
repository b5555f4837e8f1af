/*
 * Lets the user choose, for a transit, a first-side assembly method, an assembly for it, an RVO
 * depth and an RVO material. The constructor fills a WindowContext from the transit. Setting
 * FirstSide loads that method's assemblies from the database. Assigning the list selects its first
 * entry and raises change notifications for the image paths and RVO flags. Depth input is limited
 * to digits by the preview and paste handlers. The Select button checks the depth and the flange
 * compatibility before closing with true.
 */
using CS.BusinessLayer.Model;
using CS.DataLayer;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer;
using CS.UILayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Res = CableSystem.Properties.Resources;
using System.Text.RegularExpressions;

namespace CableSystem.Windows
{
    public partial class AssemblyParamsWindow : Window
    {
        private Transit _transit;

        public AssemblyParamsWindow(Transit transit)
        {
            _transit = transit;

            // The default RVO material is the first one with bit 2 set in DefaultProducts; First
            // throws if none has it.
            List<Material> materials = MainContext.Instance.GetFrameMaterials(2);

            // Initializer order matters: FirstSide is set first, which loads Assemblies and
            // selects their first item. SelectedAssembly = transit.Assembly then overrides that
            // automatic pick. Reversed, the transit's own assembly would be replaced.
            var dataCtx = new WindowContext()
            {
                AssemblyMethods = new List<AssemblyMethod>(transit.Template.AssemblyMethods),
                FirstSide = transit.Assembly?.FirstSide,
                SelectedAssembly = transit.Assembly,
                DepthRVO = transit.DepthRVO,
                Materials = materials,
                SelRVOMaterial = transit == null || transit.RVOMaterial == null ? 
                    materials.First(x => (x.DefaultProducts & 2) != 0) : transit.RVOMaterial
            };
            // The blank AssemblyMethod at index 0 serves as an empty choice. Because it is not
            // persisted, picking it clears Assemblies.
            dataCtx.AssemblyMethods.Insert(0, new AssemblyMethod());

            this.DataContext = dataCtx;
            // DataContext is assigned before InitializeComponent, so the bindings see the
            // populated context when they are first created.
            InitializeComponent();
        }

        public WindowContext DataCtx => (WindowContext)DataContext;

        /// <summary>
        /// Keeps the assembly combo in step after its binding updates. With no list, the selection
        /// is cleared. Otherwise it points at SelectedAssembly, and an IndexOf of -1 (not in the
        /// list) leaves nothing selected.
        /// </summary>
        private void onAssemblyTargetUpdated(object sender, DataTransferEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo == null)
                return;
            if (DataCtx.Assemblies == null)
            {
                combo.SelectedIndex = 0;
                combo.SelectedItem = null;
                return;
            }
            combo.SelectedItem = DataCtx.SelectedAssembly;
            combo.SelectedIndex = DataCtx.Assemblies.IndexOf(DataCtx.SelectedAssembly);
        }

        private void onPreviewDepthRVOInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !isTextAllowed(e.Text);
        }

        private void onDepthRVOPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that carry no text are cancelled outright.
            if (!e.DataObject.GetDataPresent(typeof(String)))
            {
                e.CancelCommand();
                return;
            }
            if (!isTextAllowed(((String)e.DataObject.GetData(typeof(String)))))
                e.CancelCommand();
        }

        private static bool isTextAllowed(string text)
        {
            // The pattern matches any run of non-digits, so only digit-only text passes. "12" and
            // an empty string are allowed; "1.5" and "-3" are rejected.
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void onSelectClick(object sender, RoutedEventArgs e)
        {
            // The depth must be present and accepted by Transit.IsCorrectDepthRVO. The flange
            // check below runs only when both a transit and an assembly are chosen, so having no
            // assembly passes.
            if(!DataCtx.DepthRVO.HasValue || !Transit.IsCorrectDepthRVO(DataCtx.DepthRVO.Value))
            {
                MessageBox.Show(Res.ERROR_INCORRECT_RVO_DEPTH, Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            if(_transit != null && DataCtx.SelectedAssembly != null && 
                !_transit.IsCorrectAssemblyForFlange(DataCtx.SelectedAssembly.FirstSide))
            {
                MessageBox.Show(Res.ERROR_INCORRECT_ASSEMBLY, Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            DialogResult = true;
        }

        private void onCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public class WindowContext : NotifyPropertyChanged
        {
            public IList<AssemblyMethod> AssemblyMethods { get; set; }
            private AssemblyMethod _firstSide;
            public AssemblyMethod FirstSide
            {
                get { return _firstSide; }
                set
                {
                    SetField(ref _firstSide, value);
                    // A null or unpersisted method clears Assemblies, and that in turn nulls
                    // SelectedAssembly, whose setter raises the FirstSideImgPath notification
                    // skipped by this early return.
                    if (_firstSide == null || !_firstSide.IsPersisted)
                    {
                        Assemblies = null;
                        return;
                    }
                    // Assemblies are looked up with the chosen method passed as the "firstSide"
                    // parameter.
                    DBAssemblySerializer serializer = new DBAssemblySerializer(App.DbEngine,
                        new Dictionary<string, object>() { { "firstSide", _firstSide } });
                    Assemblies = serializer.GetAssemblies();
                    OnPropertyChanged("FirstSideImgPath");
                }
            }

            private IList<Assembly> _assemblies;
            public IList<Assembly> Assemblies
            {
                get { return _assemblies; }
                set
                {
                    SetField(ref _assemblies, value);
                    // Replacing the list always resets the selection: to the first assembly, or to
                    // null for a null or empty list.
                    SelectedAssembly = _assemblies != null && _assemblies.Count > 0 ? _assemblies[0] : null;
                }
            }

            private Assembly _selectedAssembly;
            public Assembly SelectedAssembly
            {
                get { return _selectedAssembly; }
                set
                {
                    SetField(ref _selectedAssembly, value);
                    // IsRVO, IsCustomRVODepth and both image paths are computed from the
                    // selection, so each needs its own notification here.
                    OnPropertyChanged("FirstSideImgPath");
                    OnPropertyChanged("SecondSideImgPath");
                    OnPropertyChanged("IsRVO");
                    OnPropertyChanged("IsCustomRVODepth");
                }
            }

            /// <summary>
            /// Выбранная сборка содержит РВО?
            /// </summary>
            public bool IsRVO => SelectedAssembly == null ? false : SelectedAssembly.SecondSide.IsRVO;

            /// <summary>
            /// Starts at Transit.DEFAULT_RVO_DEPTH; the constructor then overwrites it with the
            /// transit's DepthRVO.
            /// </summary>
            private Decimal? _depthRVO = Transit.DEFAULT_RVO_DEPTH;
            public Decimal? DepthRVO
            {
                get { return _depthRVO; }
                set
                {
                    // The value is assigned directly, and only IsCustomRVODepth is announced;
                    // DepthRVO itself raises no change notification.
                    _depthRVO = value;
                    OnPropertyChanged("IsCustomRVODepth");
                }
            }

            /// <summary>
            /// Установлена особая глубина РВО?
            /// </summary>
            public bool IsCustomRVODepth => !_depthRVO.HasValue ? false : Transit.GetIsCustomRVODepth(_depthRVO.Value);

            /// <summary>
            /// Plain auto-properties: changing them later raises no notification.
            /// </summary>
            public Material SelRVOMaterial { get; set; }
            public IList<Material> Materials { get; set; }

            /// <summary>
            /// The selected assembly's own picture is used when it has an Image; otherwise the
            /// first-side method's picture is shown.
            /// </summary>
            public string FirstSideImgPath => (SelectedAssembly == null || string.IsNullOrEmpty(SelectedAssembly.Image)) ?
                FirstSide?.ImagePath : SelectedAssembly.ImagePath;

            /// <summary>
            /// A second-side picture appears only when an assembly is selected and has no Image. An
            /// assembly with its own Image shows one picture in the first slot and null here.
            /// </summary>
            public string SecondSideImgPath => 
                SelectedAssembly != null && string.IsNullOrEmpty(SelectedAssembly.Image) ?
                    SelectedAssembly.SecondSide.ImagePath : null;
        }

    }
}
