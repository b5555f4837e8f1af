/*
 * Edits the cable groups of one Transit in a dialog whose bindings all read a private
 * WindowContext, which the constructor builds and assigns before InitializeComponent. Each
 * cable-index text box drives a popup of matching project cables that is rebuilt on every key-up.
 * Leaving the box checks the index and writes it to its CableGroup only if the check passes. The
 * add and remove commands change the transit's groups and then tell it to refresh its unplaced
 * modules. Fill closes the window with true only after the auto-fill dialog accepts, and Cancel
 * closes it with false.
 */
using CableSystem.Properties;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using CS.UILayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CableSystem.Windows
{
    /// <summary>
    /// TransitCablesWindow.xaml
    /// </summary>
    public partial class TransitCablesWindow : Window
    {
        /// <summary>
        /// Binding source for the window. Only the Transit setter raises PropertyChanged, so Marks
        /// and the commands must be set in the object initializer before InitializeComponent reads
        /// them. SelectedGroup is read by the remove command and by its CanExecute check.
        /// </summary>
        private class WindowContext : NotifyPropertyChanged
        {
            private Transit _transit;

            public WindowContext()
            {
            }

            public CableGroup SelectedGroup { get; set; }

            public Transit Transit
            {
                get { return _transit; }
                set
                {
                    // The value must not be null, because the next line writes the application
                    // language onto it.
                    _transit = value;
                    _transit.Language = App.Language;
                    OnPropertyChanged("Transit");
                }
            }

            public IList<MarkCable> Marks { get; set; }

            public ICommand AddCableRowCommand { get; set; }
            public ICommand RemoveCableRowCommand { get; set; }
            public ICommand FillCommand { get; set; }
            public ICommand CancelCommand { get; set; }
        }

        public TransitCablesWindow(Transit transit)
        {
            // The thread culture is switched to en-US for as long as the window is open, so
            // diameters typed with a dot parse as decimals. The previous culture is restored in
            // the Fill-success and Cancel paths, and in OnClosed however the window closes.
            _prevCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            ObservableCollection<MarkCable> marks = new DBMarkCableSerializer(App.DbEngine, null).GetMarksCables(false);
            // An empty MarkCable at index 0 puts a blank entry ahead of the marks loaded from the
            // database.
            marks.Insert(0, new MarkCable());

            DataContext = new WindowContext()
            {
                Transit = transit,
                AddCableRowCommand = new RelayCommand<object>(AddCableRowExecuted),
                RemoveCableRowCommand = new RelayCommand<object>(RemoveCableRowExecuted, canRemoveCableRowExecuted),
                FillCommand = new RelayCommand<object>(FillExecuted),
                CancelCommand = new RelayCommand<object>(CancelExecuted),
                Marks = marks
            };

            // Runs after DataContext is set, so bindings find the context already filled in.
            InitializeComponent();
        }

        private WindowContext context
        {
            // The cast throws if DataContext is ever replaced by another type.
            get { return (WindowContext)DataContext; }
        }

        /// <summary>
        /// Closes the suggestion popup first. If IsCorrectIndex rejects the text, it shows an error
        /// and puts back the group's current Index without writing to the source, so the model
        /// keeps its old value.
        /// </summary>
        private  void onCableIndexLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBoxIndex = sender as TextBox;
            if (textBoxIndex == null) return;

            Popup resultPopup = getAutoCompletePopup(textBoxIndex);
            if (resultPopup != null)
                resultPopup.IsOpen = false;

            BindingExpression expr = textBoxIndex.GetBindingExpression(TextBox.TextProperty);
            // The binding's resolved source is the row's CableGroup. For any other source, nothing
            // is checked or written.
            CableGroup currentGroup = expr.ResolvedSource as CableGroup;
            if (currentGroup == null) return;
            
            if (!currentGroup.IsCorrectIndex(textBoxIndex.Text))
            {
                MessageBox.Show(string.Format(CableSystem.Properties.Resources.ERROR_CABLE_INDEX_UNIQUE_TEMPLATE, textBoxIndex.Text),
                             CableSystem.Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                textBoxIndex.Text = currentGroup.Index;
                return;
            }
            expr.UpdateSource();
        }

        /// <summary>
        /// Depends on the template layout: the text box's direct parent is a StackPanel whose
        /// second child (index 1) is the Popup. For any other parent it returns null.
        /// </summary>
        private Popup getAutoCompletePopup(TextBox textBoxIndex)
        {
            StackPanel parent = VisualTreeHelper.GetParent(textBoxIndex) as StackPanel;
            if (parent == null) return null;

            Popup resultPopup = parent.Children[1] as Popup;
            if (resultPopup == null) return null;

            return resultPopup;
        }

        private void onCableIndexKeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBoxIndex = sender as TextBox;
            if (textBoxIndex == null) return;

            Popup resultPopup = getAutoCompletePopup(textBoxIndex);
            if (resultPopup == null) return;

            if (e.Key == Key.Escape)
            {
                resultPopup.IsOpen = false;
                return;
            }

            // The popup is shown only while there is text. For example, clearing the box closes
            // it.
            string indexPattern = (sender as TextBox).Text;
            resultPopup.IsOpen = indexPattern.Length > 0;

            // Expects the popup content to be a Border wrapping a ScrollViewer that holds a
            // StackPanel. The direct cast to Border throws for other content.
            ScrollViewer scrollViewer = ((Border)resultPopup.Child).Child as ScrollViewer;
            if (scrollViewer == null) return;

            StackPanel resultStack = scrollViewer.Content as StackPanel;
            if (resultStack == null) return;

            // The list is cleared before the empty-text check, so deleting all the text also
            // removes the old suggestions.
            resultStack.Children.Clear();

            if (indexPattern.Length == 0) return;

            // Typing "K1" replaces the list with one entry per cable that the project search
            // returns for "K1" in this transit. If nothing matches, the popup closes.
            IList<Cable> findedCables = context.Transit.Project.FindCablesByIndex(indexPattern, context.Transit);
            if (findedCables.Count == 0)
            {
                resultPopup.IsOpen = false;
                return;
            }
            foreach (Cable cable in findedCables)
                addItem(resultPopup, resultStack, cable, textBoxIndex.DataContext as CableGroup);
        }

        /// <summary>
        /// The click handler captures the group bound to the text box that opened the popup. The
        /// popup stays open when SetIndexedCable returns false.
        /// </summary>
        private void addItem(Popup resultPopup, StackPanel resultStack, Cable cable, CableGroup currentGroup)
        {
            TextBlock item = new TextBlock();
            item.Text = cable.CableIndex;
            item.DataContext = cable;
            item.Margin = new Thickness(2, 3, 2, 3);
            item.Cursor = Cursors.Hand;

            item.MouseLeftButtonDown += (sender, e) =>
            {
                if (currentGroup.SetIndexedCable(cable))
                {
                    resultPopup.IsOpen = false;
                }
            };
            item.MouseEnter += (sender, e) =>
            {
                (sender as TextBlock).Background = Brushes.PeachPuff;
            };
            item.MouseLeave += (sender, e) =>
            {
                (sender as TextBlock).Background = Brushes.Transparent;
            };
            resultStack.Children.Add(item);
        }

        /// <summary>
        /// When the combo box's binding target updates, its selection is set again from the group's
        /// TemplateIndex.
        /// </summary>
        private void onModuleTemplateTargetUpdated(object sender, DataTransferEventArgs e)
        {
            ComboBox comboBoxModuleTemplates = sender as ComboBox;
            if (comboBoxModuleTemplates == null)
                return;

            CableGroup selectedGroup = comboBoxModuleTemplates.DataContext as CableGroup;
            if (selectedGroup == null)
                return;

            comboBoxModuleTemplates.SelectedIndex = selectedGroup.TemplateIndex;
        }

        private void AddCableRowExecuted(object args)
        {
            WindowContext context = (WindowContext)DataContext;
            // The new group is added first, so the notification that follows sees the changed
            // transit. The list then makes its first item current and scrolls to it.
            context.Transit.AddNewCablesGroup();
            context.Transit.NotifyChangedUnplacedModulesWithCables();

            ListCables.Items.MoveCurrentToFirst();
            ListCables.ScrollIntoView(ListCables.Items.CurrentItem);
        }

        private void RemoveCableRowExecuted(object args)
        {
            WindowContext context = (WindowContext)DataContext;
            // This runs only when canRemoveCableRowExecuted has found a selected group.
            context.Transit.RemoveCables(context.SelectedGroup.Cables, true);
            context.Transit.NotifyChangedUnplacedModulesWithCables();
        }

        private bool canRemoveCableRowExecuted(object args)
        {
            WindowContext context = (WindowContext)DataContext;
            return context.SelectedGroup != null;
        }

        private void FillExecuted(object args)
        {
            // Opened modally and owned by this window. If it returns anything other than true,
            // this window stays open.
            AutoFillWindow dialog = new AutoFillWindow(((WindowContext)DataContext).Transit)
            {
                Owner = this
            };
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                // Setting DialogResult closes this window and hands true back to whoever called
                // ShowDialog.
                this.DialogResult = true;
                Thread.CurrentThread.CurrentCulture = _prevCulture;
            }
        }

       private void CancelExecuted(object args)
        {
            this.DialogResult = false;
            Thread.CurrentThread.CurrentCulture = _prevCulture;
        }

        //ограничение на ввод в поле Диаметр
        private void onPreviewDiameterInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text: "7" and "." get through, while "," and
            // "-" are dropped. Only the new input is checked, not the whole field.
            e.Handled = !isTextAllowed(e.Text);
        }

        private void onDiameterPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-string clipboard data is refused, and so is any string that contains something
            // other than digits and dots.
            if (!e.DataObject.GetDataPresent(typeof(String))) { e.CancelCommand(); return; }

            if (!isTextAllowed((String)e.DataObject.GetData(typeof(String)))) { e.CancelCommand(); }
        }

        //только цифры и разделитель дробной части
        private static bool isTextAllowed(String text)
        {
            // Every character must be 0-9 or '.', and at least one is required. For example,
            // "12.5" matches, while "12,5" and "" do not.
            Regex regex = new Regex("^[0-9\\.]+$");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// The thread culture captured in the constructor, before it is switched to en-US.
        /// </summary>
        private System.Globalization.CultureInfo _prevCulture;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs however the window closes, including from the title bar, so the culture is
            // reset even if neither command ran.
            Thread.CurrentThread.CurrentCulture = _prevCulture;
        }

    }
}
