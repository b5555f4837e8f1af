/*
 * Window for editing a project's cable journal. It adds cables by a new index, renames cables in
 * the list, removes the selected cable, and opens an editor for a conflicted cable. The
 * constructor loads cable marks from the database before building the context, and every handler
 * reaches the project through dataCtx. Adding and renaming keep the same rule: an index must be
 * non-blank and not already found by the project's FindCableByIndex.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CS.UILayer;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CableSystem.Properties;
using CS.DataLayer;
using CS.BusinessLayer.ParamTables;


namespace CableSystem.Windows
{
	/// <summary>
	/// Interaction logic for ProjectCablesWindow.xaml
	/// </summary>
	public partial class ProjectCablesWindow : Window
	{
		class WindowContext : NotifyPropertyChanged
		{
			Project _project;
			/// <summary>
			/// Starts empty, so the add command refuses until an index is typed.
			/// </summary>
			string _newCableIndex = string.Empty;

			/// <summary>
			/// SetField raises the change, so the reset after an add reaches bound controls.
			/// </summary>
			public string NewCableIndex { get { return _newCableIndex; } set { this.SetField( ref _newCableIndex, value, nameof(NewCableIndex) ); } }

			public Cable SelectedCable { get; set; }
			/// <summary>
			/// Raises the change on every set, even when the project is the same.
			/// </summary>
			public Project Project { get { return _project; } set { _project = value; OnPropertyChanged( "Project" ); } }
			public IList<MarkCable> Marks { get; set; }

			public ICommand AddCableRowCommand { get; set; }
			public ICommand RemoveCableRowCommand { get; set; }
			public ICommand CloseCommand { get; set; }
		}


		public ProjectCablesWindow( Project project )
		{
			var marks = new DBMarkCableSerializer( App.DbEngine, null ).GetMarksCables( true );

			this.DataContext = new WindowContext
			{
				Project = project,
				AddCableRowCommand = new RelayCommand<object>( this.AddCableRowExecuted ),
				RemoveCableRowCommand = new RelayCommand<object>( this.RemoveCableRowExecuted, this.canRemoveCableRowExecuted ),
				CloseCommand = new RelayCommand<object>( this.CloseExecuted ),
				Marks = marks,
			};

			InitializeComponent();
		}

		/// <summary>
		/// Direct cast, so a DataContext of any other type throws here.
		/// </summary>
		WindowContext dataCtx { get { return (WindowContext)base.DataContext; } }

		///<summary>
		///Событие LostFocus на TextBox c индексом кабеля.
		///</summary>
		void onCableIndexLostFocus( object sender, RoutedEventArgs e )
		{
			var textBox = sender as TextBox;
			if( textBox == null )
				return;

			var bindingExpression = textBox.GetBindingExpression( TextBox.TextProperty );
			// ResolvedSource is the Cable item the TextBox is bound to. A non-Cable source ends
			// the handler with nothing changed.
			var cable = bindingExpression.ResolvedSource as Cable;
			if( cable == null )
				return;

			if( string.IsNullOrWhiteSpace( textBox.Text ) ) {
				MessageBox.Show( Properties.Resources.ERROR_CABLE_INDEX_EMPTY, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand );
				// The text reverts to the cable's current index, so the source keeps its old
				// value.
				textBox.Text = cable.CableIndex;
			}
			else if( dataCtx.Project.FindCableByIndex( textBox.Text, cable ) != null ) {
				MessageBox.Show( String.Format( Properties.Resources.ERROR_CABLE_INDEX_UNIQUE_TEMPLATE, textBox.Text ), Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand );
				textBox.Text = cable.CableIndex;
			}
			else {
				// The source is written only after both checks pass.
				bindingExpression.UpdateSource();
			}
		}


		/// <summary>
		/// Добавить кабель в журнал проекта.
		/// </summary>
		void AddCableRowExecuted( object args )
		{
			// An empty index is refused, as the edit handler refuses it.
			if( string.IsNullOrWhiteSpace( dataCtx.NewCableIndex ) ) {
				MessageBox.Show( Properties.Resources.ERROR_CABLE_INDEX_EMPTY, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand );
				return;
			}
			if( dataCtx.Project.FindCableByIndex( dataCtx.NewCableIndex, null ) != null ) {
				MessageBox.Show( String.Format( Properties.Resources.ERROR_CABLE_INDEX_UNIQUE_TEMPLATE, dataCtx.NewCableIndex ), Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand );
				return;
			}

			var cable = new Cable
			{
				CableIndex = dataCtx.NewCableIndex
			};

			// After adding, the input is cleared and the list moves its current item to the new
			// cable and scrolls it into view.
			dataCtx.Project.AddCable( cable, true );
			dataCtx.NewCableIndex = string.Empty;
			this.ListCables.Items.MoveCurrentTo( cable );
			this.ListCables.ScrollIntoView( this.ListCables.Items.CurrentItem );
		}


		/// <summary>
		/// Проекта удалить выбранный кабель.
		/// </summary>
		void RemoveCableRowExecuted( object args )
		{
			dataCtx.Project.DeleteCable( dataCtx.SelectedCable );
		}


		private bool canRemoveCableRowExecuted( object args )
		{
			// Removing is enabled only while a cable is selected.
			return dataCtx.SelectedCable != null;
		}

		void CloseExecuted( object args )
		{
            // Closing always returns true.
            this.DialogResult = true;
		}

		void onStateImgMouseUp( object sender, MouseButtonEventArgs e ) {
			// Only a cable in a conflicted state opens the editor; clicks on other cables are
			// ignored.
			if( !dataCtx.SelectedCable.IsConflictedState )
				return;
			// на данный момент, единственное конфликтное состояние - переименование кабеля на накладке
			var dlg = new EditProjectCableDlg( dataCtx.Project, dataCtx.SelectedCable ) { Owner = this };
			dlg.CenterToOwner();
			// The editor is modal and owned by this window, so the list waits until it closes.
			dlg.ShowDialog();
		}
	}
}
