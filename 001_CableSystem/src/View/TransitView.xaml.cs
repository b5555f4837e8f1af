/*
 * Hosts the interactive drawing of a transit: it draws the transit on a canvas and hands mouse
 * input to a FillingCursor for manual placement and selection of modules. The sealing and stubs
 * check boxes open a modal FillingOptionsDlg and, when a group is chosen, put the cursor into
 * adding mode with that group, filling type and module type. Unchecking a box, pressing Esc or
 * changing the DataContext leaves that mode. A right-click on a movable module builds a context
 * menu whose commands delete the module or toggle its type, and each deletion asks for
 * confirmation first.
 */
using CableSystem.Properties;
using CableSystem.Windows;
using CS.BusinessLayer.Model;
using CS.UILayer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CableSystem.View
{
    /// <summary>
    /// Interaction logic for TransitView.xaml
    /// </summary>
    public partial class TransitView : UserControl
    {
        /// <summary>
        /// Tracks manual placement and selection on the drawing canvas; it has one instance per
        /// view, so it survives DataContext changes and is re-pointed at the new context.
        /// </summary>
        private FillingCursor _cursor;

        #region routedCommands

        /// <summary>
        /// Built once in the constructor and reused by every context menu, each with the clicked
        /// Module as parameter.
        /// </summary>
        private ICommand _deleteModuleCmd;
        private ICommand _changeModuleTypeCmd;
        #endregion //routedCommands

        public TransitView()
        {
            _deleteModuleCmd = new RelayCommand<Module>(onDeleteModule);
            _changeModuleTypeCmd = new RelayCommand<Module>(onChangeModuleType);
            _cursor = new FillingCursor();
            InitializeComponent();
            // Init runs after InitializeComponent because drawingCanvas is assigned only by that
            // call.
            _cursor.Init(drawingCanvas);
        }

        public FillingCursor SelCursor { get => _cursor; }
        /// <summary>
        /// Null unless the DataContext is a TransitDrawingCtx.
        /// </summary>
        public Transit Transit
        {
            get
            {
                var ctx = this.DataContext as TransitDrawingCtx;
                return ctx?.Transit;
            }
        }

        private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctx = this.DataContext as TransitDrawingCtx;
            if (ctx == null)
                return;

            // The cursor is pointed at the new context before the canvas is redrawn, so that mouse
            // input after the redraw acts on the current transit; the adding row and the selection
            // of the previous transit end here.
            _cursor.TransitCtx = ctx;
            OnEscKey();
            drawingCanvas.Children.Clear();
            ctx.AddGraphic(drawingCanvas, parentContainer);
        }

        /// <summary>
        /// After the cursor handles the click, the sealing check box is set from IsAddingSealing so
        /// it shows the state the click left; marking the event handled stops it from bubbling
        /// further.
        /// </summary>
        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _cursor.OnMouseLeftButtonDown(e);
            checkAddSealing.IsChecked = _cursor.IsAddingSealing;
            e.Handled = true;
        }

        private void onMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _cursor.OnMouseLeftButtonUp(e);
            e.Handled = true;
        }
        /// <summary>
        /// Unlike the button events, movement is not marked handled.
        /// </summary>
        private void onMouseMove(object sender, MouseEventArgs e)
        {
            _cursor.OnMouseMove(e);
        }

        /// <summary>
        /// Only movable modules get a menu; a click anywhere else returns without marking the event
        /// handled.
        /// </summary>
        private void onMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var sourceElem = e.Source as FrameworkElement;
                var moduleCtx = getMoveableModuleCtx(e.Source as FrameworkElement);
            if (moduleCtx == null)
                return;

            // A fresh menu is assigned to the clicked element on every right-click, replacing any
            // earlier one, so its commands carry the module just clicked.
            var menu = new ContextMenu();
            sourceElem.ContextMenu = menu;
            var childMenu = new MenuItem();
            childMenu.Header = Properties.Resources.MENU_ITEM_DELETE_MODULE;
            childMenu.Command = _deleteModuleCmd;
            childMenu.CommandParameter = moduleCtx.Entity;
            menu.Items.Add(childMenu);

            childMenu = new MenuItem();
            childMenu.Header = Properties.Resources.MENU_ITEM_CHANGE_MODULE_TYPE;
            childMenu.Command = _changeModuleTypeCmd;
            childMenu.CommandParameter = moduleCtx.Entity;
            menu.Items.Add(childMenu);

            e.Handled = true;
        }

        /// <summary>
        /// After a Yes the module is cleared from the transit and only then is the change to
        /// unplaced modules with cables signalled; any other answer changes nothing.
        /// </summary>
        private void onDeleteModule(Module module)
        {
            if (MessageBox.Show(Properties.Resources.FILLING_CLEAR_MODULE_WARNING, Properties.Resources.APP_TITLE,
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            Transit.ClearModule(module);
            Transit.NotifyChangedUnplacedModulesWithCables();
        }

        private void onChangeModuleType(Module module)
        {
            module.ToggleType();
        }
        /// <summary>
        /// Same confirmation step, applied to every module the cursor has selected.
        /// </summary>
        private void onDeleteSelected(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.FILLING_CLEAR_SELECTED_WARNING, Properties.Resources.APP_TITLE,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return;

            _cursor.ClearSelectedModules();
        }

        /// <summary>
        /// Returns the element's drawing context only when it holds a module whose template is
        /// movable; a null element, another DataContext type, a null entity or a fixed module give
        /// null.
        /// </summary>
        private ModuleDrawingCtx getMoveableModuleCtx(FrameworkElement element)
        {
            var moduleCtx = element?.DataContext as ModuleDrawingCtx;
            if (moduleCtx == null || moduleCtx.Entity == null)
                return null;
            var module = moduleCtx.Entity as Module;
            if (!module.Template.IsMoveable)
                return null;

            return moduleCtx;
        }
        /// <summary>
        /// If the options dialog yields no selected group, the check box is unchecked again so it
        /// does not show a mode that was never entered.
        /// </summary>
        private void onSetSealingCursor(object sender, RoutedEventArgs e)
        {
            var filOptDlg = processManualFillingStart(sender, false);
            if (filOptDlg == null)
                return;

            var ctx = filOptDlg.FillingCtx;
            if (ctx.SelectedGroup == null)
            {
                ((CheckBox)sender).IsChecked = false;
                return;
            }

            _cursor.SetAddingMode(ctx.SelectedGroup, ctx.FillingType, ctx.ModuleType);
        }
        /// <summary>
        /// Follows the sealing path with isStubsFilling true, but a missing group returns with the
        /// check box left as it is.
        /// </summary>
        private void onSetStubsCursor(object sender, RoutedEventArgs e)
        {
            var filOptDlg = processManualFillingStart(sender, true);
            if (filOptDlg == null)
                return;

            var ctx = filOptDlg.FillingCtx;
            if (ctx.SelectedGroup == null)
                return;

            _cursor.SetAddingMode(ctx.SelectedGroup, ctx.FillingType, ctx.ModuleType);
        }
        /// <summary>
        /// Ends adding mode, calls Clear on the cursor and unchecks the sealing box;
        /// onDataContextChanged calls it on each new context.
        /// </summary>
        internal void OnEscKey()
        {
            _cursor.ClearAdding();
            _cursor.Clear();
            checkAddSealing.IsChecked = false;
        }

        /// <summary>
        /// Returns the confirmed options dialog, or null when manual filling should not start:
        /// unchecking the box ends adding mode and clears the cursor, and cancelling the dialog
        /// unchecks the box, keeping box and cursor in step.
        /// </summary>
        private FillingOptionsDlg processManualFillingStart(object sender, bool isStubsFilling)
        {
            var ctx = this.DataContext as TransitDrawingCtx;
            if (ctx == null)
                return null;

            var checkBox = sender as CheckBox;
            if (checkBox == null)
                return null;
            if (checkBox.IsChecked != true)
            {
                _cursor.ClearAdding();
                _cursor.Clear();
                return null;
            }


            var filOptDlg = new FillingOptionsDlg(ctx.Transit, isStubsFilling);
            // Owned by the main window and shown modally, so the method waits until the dialog
            // closes; DialogResult is a nullable bool and only true proceeds.
            filOptDlg.Owner = Application.Current.MainWindow;
            filOptDlg.ShowDialog();
            if (filOptDlg.DialogResult != true)
            {
                checkBox.IsChecked = false;
                return null;
            }

            return filOptDlg;
        }
    }
}
