/*
 * A dialog that lists stored projects and either saves the opened project under a typed name or
 * deletes a chosen project, chosen by the flag passed to the constructor. The list view and the
 * context share one ObservableCollection; filtering and header clicks refetch projects from the
 * database and refill that collection in place. Delete acts on CurrentProject and save acts on
 * OpenedProject, and each closes the dialog with a true result only when it succeeds. A failed
 * save puts back the opened project's name, ids, sync states, transits and cables from backups
 * taken before the save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using CableSystem.Windows;
using System.Collections.ObjectModel;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.DataLayer;
using NLog;
using CS.UILayer;
using CableSystem.Properties;

namespace CableSystem.Windows
{
    /// <summary>
    /// Interaction logic for ProjectActionDlg.xaml
    /// </summary>
    public partial class ProjectActionDlg : Window
    {
        /// <summary>
        /// Binding source for the dialog; IsSaveAction and IsDeleteAction are two views of one
        /// flag, so setting either one flips the other.
        /// </summary>
        private class WindowContext
        {
            public ObservableCollection<Project> Projects { get; set; }

            public ICommand DeleteExecuted { get; set; }
            public ICommand SaveExecuted { get; set; }

            /// <summary>
            /// Starts as an empty, unnamed project with the shared templates; DeleteExecuted takes
            /// it as the project to delete.
            /// </summary>
            public Project CurrentProject { get; set; }

            public Project OpenedProject { get; set; }

            public bool IsSaveAction { get; set; }

            public bool IsDeleteAction
            {
                get { return !IsSaveAction; }
                set { IsSaveAction = !value; }
            }
        }

        /// <summary>
        /// Last text typed in the filter box; HeaderClick sends it along so that a sort keeps the
        /// current filter.
        /// </summary>
        public string textFilter;

        public ProjectActionDlg(Project openedProject, bool isSaveteAction)
        {
            InitializeComponent();

            Title = isSaveteAction ? Properties.Resources.SAVE_AS_PROJECT_TITLE : Properties.Resources.DELETE_PROJECT_DIALOG;

            IDictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("sortField", "ModifiedDate");
            parameters.Add("order", "DESC");
            parameters.Add("templates", MainContext.Instance.Templates);
            // The first load is newest-modified first, which matches the Descending starting value
            // of _currentOrder.
            var projects = new DBProjectSerializer(App.DbEngine, parameters).GetProjects();
            // The same collection becomes WindowContext.Projects, so later Clear and Add calls on
            // Projects update the list view without resetting ItemsSource.
            srchProject.ItemsSource = projects;

            DataContext = new WindowContext()
            {
                DeleteExecuted = new RelayCommand<object>(DeleteExecuted),
                SaveExecuted = new RelayCommand<object>(SaveExecuted),
                CurrentProject = new Project() { Templates = MainContext.Instance.Templates },
                OpenedProject = openedProject,
                Projects = projects,
                IsSaveAction = isSaveteAction,
            };
            ((WindowContext)DataContext).CurrentProject.Name = string.Empty;

            var view = (CollectionView)CollectionViewSource.GetDefaultView(srchProject.ItemsSource);
        }

        private void DeleteExecuted(object args)
        {
            var project = ((WindowContext)DataContext).CurrentProject;
            if (project == null)
            {
                return;
            }

            // The project open in the main window cannot be deleted; it is matched by Id, not by
            // reference.
            if (project.Id == ((WindowContext)DataContext).OpenedProject.Id)
            {
                MessageBox.Show(Properties.Resources.DELETE_OPENED_PROJECT,
                                Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var dbSerializer = new DBProjectSerializer(App.DbEngine);
            dbSerializer.Delete(project);
            // Setting DialogResult closes the dialog with true; the error paths return without
            // setting it, so the dialog stays open.
            DialogResult = true;
        }

        private void SaveExecuted(object args)
        {
            var project = ((WindowContext)DataContext).OpenedProject;

            if (project == null)
            {
                return;
            }

            // Restored in the catch block, since the project's name can change between here and a
            // failed save.
            var nameBackup = project.Name;
            // Kept so a failed save can undo UnPersist below, which clears every Id, marks every
            // entity modified and drops the transits and cables marked deleted.
            var transitsBackup = project.Transits.ToList();
            var cablesBackup = project.Cables.ToList();
            var statesBackup = new List<Tuple<DatabaseEntity, long, DbSyncState, DatabaseEntity>>();
            try
            {
                // An empty or whitespace-only name is rejected before anything is changed, so
                // there is nothing to undo on this path.
                if (string.IsNullOrWhiteSpace(projectName.Text))
                {
                    MessageBox.Show(Properties.Resources.ERROR_PROJECT_NAME_EMPTY, 
                                            Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                BindingExpression be = projectName.GetBindingExpression(TextBox.TextProperty);
                // Pushes the typed name into its bound source now rather than waiting for the
                // binding's own update trigger.
                be.UpdateSource();

                // Records each entity's Id, sync state and DB copy for the project, every transit
                // and cable, and the modules, blocks and cables of transits not marked deleted.
                statesBackup.AddRange(new DatabaseEntity[] { project }.Concat(transitsBackup).Concat(cablesBackup)
                    .Concat(transitsBackup.Where(x => x.SyncState != DbSyncState.Deleted).SelectMany(x => x.Modules.Concat<DatabaseEntity>(x.Blocks).Concat(x.Cables)))
                    .Select(x => Tuple.Create(x, x.Id, x.SyncState, x.DbCopy)));
                project.UnPersist();
                var dbSerializer = new DBProjectSerializer(App.DbEngine);
                dbSerializer.Update(project);
                DialogResult = true;
            }
            catch (DbException ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Debug(ex);
                // A database error whose message contains projectname, in any case, is reported as
                // a duplicate name; any other database error gets the generic message. Exceptions
                // that are not DbException are not caught here.
                if (ex.Message.ToLower().Contains("projectname"))
                {
                    MessageBox.Show(string.Format(Properties.Resources.ERROR_PROJECT_NAME_UNIQUE_TEMPLATE, project.Name), 
                                            Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.ERROR_UNKNOWN_DB_PROBLEM,
                                        Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Undoes the name change and UnPersist so the open project stays as it was before
                // the failed save.
                project.Name = nameBackup;
                // Every Id is put back, but only the InSync and MergeConflict states are
                // reapplied, using the current version or the saved DB copy; other states stay as
                // UnPersist left them.
                foreach (var state in statesBackup)
                {
                    state.Item1.Id = state.Item2;
                    if (state.Item3 == DbSyncState.InSync)
                        state.Item1.SetInSyncState(state.Item1.Version);
                    else if (state.Item3 == DbSyncState.MergeConflict)
                        state.Item1.SetConflictedState(state.Item4);
                }
                // Transits that UnPersist dropped have no Project; each is reattached and
                // reinserted at its old index. Going in ascending order keeps the indexes right:
                // if items 1 and 3 of four were dropped, inserting 1 first rebuilds 0, 1, 2, so 3
                // then lands after them.
                for (int i = 0; i < transitsBackup.Count; i++)
                {
                    if (transitsBackup[i].Project != null)
                        continue;
                    transitsBackup[i].Project = project;
                    project.Transits.Insert(i, transitsBackup[i]);
                }
                // Cables are matched by reference, so only the ones actually removed are added
                // back, through AddCable with false as its second argument.
                foreach (var cable in cablesBackup.Where(x => !project.Cables.Any(c => ReferenceEquals(c, x))))
                    project.AddCable(cable, false);
            }           
        }

        private void SearchFilter(object sender, TextChangedEventArgs e)
        {
            // Stores the filter for HeaderClick, then refetches using only the filter and the
            // templates, with no sort field or order.
            textFilter = txtFilter.Text;

            IDictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("searchFilter", textFilter);
            parameters.Add("templates", MainContext.Instance.Templates);
            ObservableCollection<Project> projects = new DBProjectSerializer(App.DbEngine, parameters).GetProjects();
            ((WindowContext)DataContext).Projects.Clear();
            foreach (var current in projects)
            {
                ((WindowContext)DataContext).Projects.Add(current);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged on txtFilter.
            txtFilter.Text = string.Empty;
        }

        private GridViewColumnHeader listViewSortCol = null;
        private SortAdornerAction listViewSortAdorner = null;
        /// <summary>
        /// Starts as Descending to match the initial ModifiedDate DESC load, so the first header
        /// click asks for Ascending.
        /// </summary>
        private ListSortDirection _currentOrder = ListSortDirection.Descending;
        private string _sortBy;

        // http://stackoverflow.com/a/3651744/476315
        private void HeaderClick(object sender, RoutedEventArgs e)
        {
            
            var column = sender as GridViewColumnHeader;
            // The header's Tag carries the sort field name that is sent to the database query.
            _sortBy = column.Tag.ToString();

            // Only one column shows an arrow at a time: the previous header's adorner and any view
            // sort descriptions are removed first.
            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                srchProject.Items.SortDescriptions.Clear();
            }

            // The order flips on every click, on any column, so clicking a different column
            // continues from the last order instead of resetting it.
            _currentOrder = _currentOrder == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            listViewSortCol = column;
            listViewSortAdorner = new SortAdornerAction(listViewSortCol, _currentOrder);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);

            IDictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("sortField", _sortBy);
            parameters.Add("order", _currentOrder == ListSortDirection.Descending ? "DESC" : "ASC");
            parameters.Add("searchFilter", textFilter);
            parameters.Add("templates", MainContext.Instance.Templates);
            // Sorting is done by the database query, not by the view; the results replace the
            // contents of the shared collection.
            ObservableCollection<Project> projects = new DBProjectSerializer(App.DbEngine, parameters).GetProjects();
            ((WindowContext)DataContext).Projects.Clear();
            foreach (var current in projects)
            {
                ((WindowContext)DataContext).Projects.Add(current);
            }
        }
    }

    /// <summary>
    /// Draws a small filled triangle near the right end of a column header, pointing up for
    /// ascending and down for descending.
    /// </summary>
    public class SortAdornerAction : Adorner
    {
        public ListSortDirection Direction { get; private set; }

        public SortAdornerAction(UIElement element, ListSortDirection dir) : base(element)
        {
            Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Headers narrower than 20 pixels get no arrow, which keeps room for the 7-pixel glyph
            // placed 15 pixels from the right edge.
            if (AdornedElement.RenderSize.Width < 20)
            {
                return;
            }

            // For a 100x25 header the origin moves to (85, 10), so the 7x4 glyph spans x 85 to 92
            // and y 10 to 14.
            TranslateTransform transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);

            Geometry geometry = ascGeometry;
            if (Direction == ListSortDirection.Descending)
            {
                geometry = descGeometry;
            }

            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            drawingContext.Pop();
        }

        /// <summary>
        /// Parsed once and shared by every adorner instance.
        /// </summary>
        private static Geometry ascGeometry =
            Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        private static Geometry descGeometry =
            Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");
    }
}
