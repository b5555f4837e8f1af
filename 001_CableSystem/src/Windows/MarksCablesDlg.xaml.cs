/*
 * Lists cable marks loaded from the database and lets the user add, edit, delete, import and
 * export them. Every action reaches the window through commands held in a WindowContext set as
 * DataContext in the constructor, and the handlers reach the shared list and selected mark through
 * ctx. Adding and editing both go through AddMarksCablesDlg, which is given the same list instance
 * the view shows. Import and export run on BackgroundWorker threads and finish in completion
 * handlers on the UI thread. Clicking a column header queries the database again with a sort field
 * and direction and refills the list in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.DataLayer;
using CS.UILayer;
using Binding = System.Windows.Data.Binding;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer.Excel;
using CableSystem.Properties;


namespace CableSystem.Windows
{
	/// <summary>
	/// Interaction logic for MarksCablesDlg.xaml
	/// </summary>
	public partial class MarksCablesDlg : Window
	{
		/// <summary>
		/// Header that currently carries the sort arrow; it stays null until the first header click
		/// and tells HeaderClick whether an old adorner must be removed.
		/// </summary>
		private GridViewColumnHeader listViewSortCol = null;
		private SortAdornerAction listViewSortAdorner = null;
		/// <summary>
		/// One direction is shared by all columns and starts at Ascending, the enum default, so the
		/// first header click sorts descending, and moving to another column flips from the
		/// previous direction instead of restarting.
		/// </summary>
		ListSortDirection _currentOrder;
		private string _sortBy;

		#region Wrappers

		/// <summary>
		/// Only CablesMarks raises a change notification, through SetField; assigning SelectedMark
		/// or a command after construction does not notify the view.
		/// </summary>
		private class WindowContext : NotifyPropertyChanged
		{
			public MarkCable SelectedMark { get; set; }
			private IList<MarkCable> _cablesMarks;
			public IList<MarkCable> CablesMarks
			{
				get { return _cablesMarks; }
				set { SetField(ref _cablesMarks, value, "CablesMarks"); }
			}
			public ICommand ApplyMarksExecuted { get; set; }
			public ICommand AddMarksExecuted { get; set; }
			public ICommand DeleteMarksExecuted { get; set; }
		    public ICommand ImportMarksExecuted { get; set; }
		    public ICommand ExportMarksExecuted { get; set; }
		} 

		/// <summary>
		/// The cast throws if DataContext ever holds another type, so every handler relies on it
		/// staying the WindowContext set in the constructor.
		/// </summary>
		private WindowContext ctx
		{
			get { return (WindowContext)DataContext; }
		}

		#endregion

		public MarksCablesDlg()
		{
			InitializeComponent();
			// Loaded with no search parameters, unlike the sorted query in HeaderClick.
			var cabMarks = new DBMarkCableSerializer(App.DbEngine).GetMarksCables();
			DataContext = new WindowContext
			{
				ApplyMarksExecuted = new RelayCommand<object>(ApplyMarksExecuted),
				AddMarksExecuted = new RelayCommand<object>(AddMarksExecuted),
				DeleteMarksExecuted = new RelayCommand<object>(DeleteMarksExecuted),
                ImportMarksExecuted = new RelayCommand<object>(ImportMarksExecuted),
                ExportMarksExecuted = new RelayCommand<object>(ExportMarksExecuted),

				CablesMarks = cabMarks,
			};
		}

		#region Command Handling

		private void AddMarksExecuted(object args)
		{
			
			// Called without a selected mark, unlike ApplyMarksExecuted.
			var dialog = new AddMarksCablesDlg(ctx.CablesMarks) { Owner = this };
			dialog.CenterToOwner();
			dialog.ShowDialog();

		}

        private void DeleteMarksExecuted(object args)
        {
            
            var selItem = ctx.SelectedMark;

            try
            {
                var enSerial = new DBMarkCableSerializer(App.DbEngine);
                
                // Only a successful database delete removes the item, so the view never drops a
                // row that is still stored.
                if (enSerial.Delete(selItem))
                    ctx.CablesMarks.Remove(selItem);
                else
                {

                    // When Delete returns false the user may stop here; otherwise the mark is
                    // merged and then opened for editing, and the edit dialog opens even after a
                    // failed Merge has shown its error.
                    if (MessageBox.Show(Properties.Resources.ERROR_DELETE_ENTITY, Properties.Resources.APP_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        return;

                    if (!enSerial.Merge(selItem))
                        MessageBox.Show(Properties.Resources.ERROR_MERGE_ENTITY, Properties.Resources.APP_TITLE,MessageBoxButton.OK, MessageBoxImage.Error);

                    ApplyMarksExecuted(args);    
                }
                
                
            }
            catch (System.Data.Common.DbException ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Debug(ex);

                // Lowering the message makes the foreign-key match case-insensitive, so a mark
                // still referenced elsewhere gets its own message and any other DbException gets
                // the generic one; the exception itself is only logged at Debug level.
                MessageBox.Show(
                    ex.Message.ToLower().Contains("foreign key constraint")
                        ? string.Format(CableSystem.Properties.Resources.ERROR_MARK_FOREIGN_KEY_TEMPLATE)
                        : CableSystem.Properties.Resources.ERROR_UNKNOWN_DB_PROBLEM,
                    CableSystem.Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ApplyMarksExecuted(object args)
		{
			// SelectedMark can be null, for example on a double-click with no selection, and is
			// passed on to AddMarksCablesDlg as it is.
			var selItem = ctx.SelectedMark;
			var dialog = new AddMarksCablesDlg(ctx.CablesMarks, selItem) { Owner = this };
			dialog.CenterToOwner();
			dialog.ShowDialog();
		}

		/// <summary>
		/// Ignores what was clicked and edits whatever SelectedMark currently holds.
		/// </summary>
		private void onDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ApplyMarksExecuted(null);
		}

        void ImportMarksExecuted(object args)
        {
            var dlg = new ImportCablesMarksDlg() { Owner = this };
            dlg.ShowDialog();
            // Read after ShowDialog returns, so a closed or cancelled import dialog starts no
            // work.
            if (dlg.DialogResult != true)
                return;

            var bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.ProgressChanged += onCablesJournalProgressChanged;
            bw.RunWorkerCompleted += onCablesMarksImportCompleted;
		    // Built on the UI thread before the worker starts and captured by the lambda, so the
		    // background code does not read MainContext.Instance itself.
		    var project = new Project(MainContext.Instance.Project);
            bw.DoWork += (s, e) =>
            {
                var argument = e.Argument as ImportCablesMarksDlg.WindowContext;
                // A missing or wrong-typed argument ends the work with a null Result; the
                // completion handler ignores Result and reloads in every case.
                if (argument == null) return;

	            var ser = new ImportSerializer(App.DbEngine){Project = project};
                ser.LoadMarks(argument.FileName, argument.Scheme);
                
                e.Result = ser;
            };

            // dlg.DataCtx arrives in DoWork as e.Argument.
            bw.RunWorkerAsync(dlg.DataCtx);
        }

        /// <summary>
        /// Shows the error of a failed import, ignores e.Result and reloads every mark from the
        /// database. Assigning CablesMarks raises its change notification, so the bound list updates.
        /// </summary>
        void onCablesMarksImportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            var marks = new DBMarkCableSerializer(App.DbEngine).GetMarksCables();
            ctx.CablesMarks = marks;
        }

        void ExportMarksExecuted(object args)
        {
            var dlg = new SaveFileDialog
            {
                Filter = Properties.Resources.MARKS_TABLE_EXPORT_FILTER
            };

            // ShowDialog returns bool?, so both null and false cancel.
            if (dlg.ShowDialog() != true)
                return;

            try
            {
                // An existing file is removed first; an IOException here, such as a file held open
                // elsewhere, shows its message and stops the export.
                if (File.Exists(dlg.FileName))
                    File.Delete(dlg.FileName);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.ProgressChanged += onCablesJournalProgressChanged;
            bw.RunWorkerCompleted += onCablesJournalExportCompleted;
            bw.DoWork += (s, e) =>
            {

                var fileName = e.Argument as string;
                if (fileName == null) return;

                var ser = new ExportSerializer { Project = MainContext.Instance.Project, Language = App.Language };
                // Marks are read again inside the worker with default parameters, so the exported
                // order does not follow the header sort shown in the list.
                var marks = new DBMarkCableSerializer(App.DbEngine).GetMarksCables();
                ser.SaveCablesMarks(fileName, marks);
                e.Result = ser;
            };

	        bw.RunWorkerAsync(dlg.FileName);
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends; on success it opens the written file with
        /// its shell-associated program, and a null Result, as when DoWork got no file name, does
        /// nothing.
        /// </summary>
        void onCablesJournalExportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var ser = e.Result as ExportSerializer;
            if (ser == null) return;

            Process.Start(new ProcessStartInfo(ser.FileName) { UseShellExecute = true });
        }
        /// <summary>
        /// Both workers subscribe to this empty handler, while neither DoWork lambda here calls
        /// ReportProgress.
        /// </summary>
        void onCablesJournalProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
		#endregion

		/// <summary>
		/// Sorts by querying the database, not through the view's SortDescriptions, which are only
		/// cleared; the header's Tag becomes the sort field, so a header without a Tag throws.
		/// Example: the first click on any tagged header sends order DESC and draws a descending
		/// arrow, and the next click on any header sends ASC.
		/// </summary>
		void HeaderClick(object sender, RoutedEventArgs e)
		{
			var columnHeader = sender as GridViewColumnHeader;
			_sortBy = columnHeader.Tag.ToString();
			if (listViewSortCol != null)
			{
				AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
				MarksCablesList.Items.SortDescriptions.Clear();
			}
			_currentOrder = (_currentOrder == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
			listViewSortCol = columnHeader;
			listViewSortAdorner = new SortAdornerAction(listViewSortCol, _currentOrder);
			AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);


			var searchParams = new Dictionary<string, object>();
			searchParams.Add("sortField", _sortBy);
			searchParams.Add("order", _currentOrder == ListSortDirection.Descending ? "DESC" : "ASC");
			var filtredMarks = new DBMarkCableSerializer(App.DbEngine, searchParams).GetMarksCables();
			// The existing list is cleared and refilled instead of assigning CablesMarks, so the
			// instance held by AddMarksCablesDlg stays valid and no CablesMarks change is raised;
			// the view updates only if that list notifies by itself.
			ctx.CablesMarks.Clear();
			foreach (var item in filtredMarks)
			{
				ctx.CablesMarks.Add(item);
			}

		}

	}
}
