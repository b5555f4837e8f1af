/*
 * Lets the user pick a project from a list read from the database, filtered by search text and
 * sorted by column. The constructor loads projects newest-modified first and puts the same
 * collection both in the WindowContext and in srchProject.ItemsSource, so the filter and sort
 * handlers refill that one collection with Clear and Add. Opening sets DialogResult, which closes
 * the dialog, and the caller then reads SelectedProject. SortAdorner draws the arrow on the sorted
 * column header.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CS.BusinessLayer;
using CS.DataLayer;
using CS.BusinessLayer.Model;
using CS.UILayer;

namespace CableSystem.Windows
{
    /// <summary>
    /// Interaction logic for OpenProjectDlg.xaml
    /// </summary>
    public partial class OpenProjectDlg : Window
    {
        private class WindowContext
        {
            public Project SelectedProject { get; set; }
            public ICommand OpenExecuted { get; set; }

            public ObservableCollection<Project> Projects { get; set; }
        }

        /// <summary>
        /// Last filter text; null until the user types, and HeaderClick passes it on so sorting
        /// keeps the current filter.
        /// </summary>
        public string textFilter;
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;
        
        /// <summary>
        /// Shared by all columns and starting at Ascending, so the first header click sorts
        /// descending.
        /// </summary>
        ListSortDirection _currentOrder;
        private string _sortBy;

        public OpenProjectDlg()
        {
            /// Список документов
            var searchParams = new Dictionary<string, object>();
            searchParams.Add("sortField", "ModifiedDate");
            searchParams.Add("order", "DESC");
            searchParams.Add("templates", MainContext.Instance.Templates);
            var projectCollection = new DBProjectSerializer(App.DbEngine, searchParams).GetProjects();

            DataContext = new WindowContext
            {
                OpenExecuted = new RelayCommand<object>(OpenExecuted),

                Projects = projectCollection
            };
            // DataContext is set before InitializeComponent, so bindings find the WindowContext
            // while the XAML loads.
            InitializeComponent();
            srchProject.ItemsSource = projectCollection;
        }

        #region Command Handling

        /// <summary>
        /// args is ignored; the choice is whatever SelectedProject holds, possibly null, when
        /// setting DialogResult closes the modal dialog.
        /// </summary>
        private void OpenExecuted(object args)
        {
            DialogResult = true;
        }

        #endregion

        public Project SelectedProject { get { return ((WindowContext)DataContext).SelectedProject; } }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            // Setting Text raises TextChanged when the text changes, so SearchFilter reloads the
            // unfiltered list.
            txtFilter.Text = string.Empty;
        }

        /// <summary>
        /// Runs on each text change with one database query each time; it sends no sort parameters,
        /// so after typing the order is the serializer's default rather than the header sort or
        /// ModifiedDate.
        /// </summary>
        private void SearchFilter(object sender, TextChangedEventArgs e)
        {
                textFilter = txtFilter.Text;
                var searchParams = new Dictionary<string, object>();
                searchParams.Add("searchFilter", textFilter);
                searchParams.Add("templates", MainContext.Instance.Templates);
                var filtredProjects = new DBProjectSerializer(App.DbEngine, searchParams).GetProjects();
                ((WindowContext)DataContext).Projects.Clear();
                foreach (Project item in filtredProjects)
                {
                    ((WindowContext)DataContext).Projects.Add(item);
                }
        }

        /// <summary>
        /// Same query as the filter plus the sort field from the header's Tag and ASC or DESC; a
        /// header without a Tag throws.
        /// </summary>
        void HeaderClick(object sender, RoutedEventArgs e)
        {
            var columnHeader = sender as GridViewColumnHeader;
            _sortBy = columnHeader.Tag.ToString();
            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                srchProject.Items.SortDescriptions.Clear();
            }
            _currentOrder = (_currentOrder == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            listViewSortCol = columnHeader;
            listViewSortAdorner = new SortAdorner(listViewSortCol, _currentOrder);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
            var searchParams = new Dictionary<string, object>();
            searchParams.Add("sortField",_sortBy);
            searchParams.Add("order", _currentOrder == ListSortDirection.Descending ? "DESC" : "ASC");
            searchParams.Add("searchFilter", textFilter);
            searchParams.Add("templates", MainContext.Instance.Templates);
            var filtredProjects = new DBProjectSerializer(App.DbEngine, searchParams).GetProjects();
            ((WindowContext)DataContext).Projects.Clear();
            foreach (Project item in filtredProjects)
            {
                ((WindowContext)DataContext).Projects.Add(item);
            }
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is handed to OpenExecuted, which does not use it.
            var datacontext = ((FrameworkElement)e.OriginalSource).DataContext;
            OpenExecuted(datacontext);
        }
    }

    /// <summary>
    /// Direction is fixed at construction, so HeaderClick creates a new adorner for each sort
    /// change; the two geometries are static and shared by all instances.
    /// </summary>
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// A triangle 7 wide and 4 high pointing up; descGeometry is the same shape pointing down.
        /// </summary>
        static Geometry ascGeometry =
             Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        static Geometry descGeometry =
             Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
             : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Headers narrower than 20 units get no arrow, leaving room for the 15-unit right
            // offset.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // Example: a 100 by 25 header gives an offset of (85, 10), so the triangle covers x 85
            // to 92 and y 10 to 14, near the right edge and about centred vertically.
            TranslateTransform transform = new TranslateTransform
                  (
                      AdornedElement.RenderSize.Width - 15,
                      (AdornedElement.RenderSize.Height - 5) / 2
                  );
            drawingContext.PushTransform(transform);

            Geometry geometry = ascGeometry;
            if (this.Direction == ListSortDirection.Descending)
                geometry = descGeometry;
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            // Pop removes the pushed transform so later drawing in this context is not shifted.
            drawingContext.Pop();
        }
    }
}
