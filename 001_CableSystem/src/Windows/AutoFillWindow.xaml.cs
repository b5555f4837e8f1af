/*
 * Dialog that runs an automatic fill of a transit with one module type and reports the outcome.
 * The constructor picks sealing or cap modules from the project setting and wires both commands
 * into the context. The fill command runs AutoFill over the stored transit, shows an error for
 * insufficient space or any other non-success result, then closes the dialog.
 */
using System;
using System.Text;
using System.Windows;
using CS.BusinessLayer.Model;
using CS.UILayer;
using System.Windows.Input;
using CS.BusinessLayer;
using CS.BusinessLayer.ParamTables;


namespace CableSystem.Windows {
	/// <summary>
	/// Interaction logic for AutoFillWindow.xaml
	/// </summary>
	public partial class AutoFillWindow : Window
	{
		private class WindowContext : NotifyPropertyChanged
		{
			public TypeModule ModuleType { get; set; }
			public ICommand AutoFillCommand { get; set; }
			public ICommand CancelCommand { get; set; }
		}

		Transit _transit;

		public AutoFillWindow( Transit transit )
		{
			// The transit is kept because both the fill and the seal-group message read it after
			// construction.
			_transit = transit;
			this.DataContext = new WindowContext
			{
				AutoFillCommand = new RelayCommand<object>( this.AutoFillExecuted ),
				CancelCommand = new RelayCommand<object>( this.CancelExecuted ),
				ModuleType = transit.Project.UseSealModules ? TypeModule.Sealing : TypeModule.Cap
			};

			InitializeComponent();
		}

		private void AutoFillExecuted( object args )
		{
			var dataCtx = this.DataContext as WindowContext;
			// If the context is not a WindowContext, the dialog closes as not accepted and no fill
			// runs.
			if( dataCtx == null ) {
				this.DialogResult = false;
				return;
			}

			var result = new AutoFill( _transit ).Execute( dataCtx.ModuleType );
			switch( result ){
				case AutoFill.FillResult.Success:
					break;
				case AutoFill.FillResult.InsufficientSpace: {
					// The message is filled with the groups still to seal, one per line, built by
					// msgForModulesToSeal.
					var msg = String.Format( Properties.Resources.AUTOFILL_INSUFFICIENT_SPACE_FORMAT, msgForModulesToSeal );
					MessageBox.Show( msg, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error );
					break;
				}
				// Any result other than Success or InsufficientSpace reaches this branch.
				default: {
					MessageBox.Show( Properties.Resources.AUTOFILL_UNKNOWN_PROBLEM, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error );
					break;
				}
			}

			// Every result except Cancel closes the dialog as accepted, including the error
			// results after their message box.
			this.DialogResult = result != AutoFill.FillResult.Cancel;

		}

		private string msgForModulesToSeal
		{
			// Rebuilt on each read by asking the transit for its groups to seal in the app
			// language and appending each group's ToString on its own line.
			get {
				StringBuilder msg = new StringBuilder();
				_transit.GetModuleGroupsToSeal( App.Language ).ForEach( x => msg.AppendLine( x.ToString() ) );
				return msg.ToString();
			}
		}

		private void CancelExecuted( object args )
		{
			this.DialogResult = false;
		}
	}
}
