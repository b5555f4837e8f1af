/*
 * Dialog that gathers the input for importing a cable journal from an Excel file: the file, its
 * heading columns, a Scheme, and a frame type with sub-type. Choosing a file sets FileName, whose
 * setter reads the heading line through ImportSerializer and publishes it as Columns. Starting the
 * load is refused while the Scheme reports a cables validation error. Otherwise the dialog returns
 * true and the caller reads the choices through DataCtx.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CS.BusinessLayer;
using CS.DataLayer.Excel;
using CS.BusinessLayer.Excel;
using CS.BusinessLayer.ParamTables;
using CableSystem.Properties;


namespace CableSystem.Windows
{
	/// <summary>
	/// Interaction logic for ImportCablesJournalDlg.xaml
	/// </summary>
	public partial class ImportCablesJournalDlg : Window
	{
		public class WindowContext : NotifyPropertyChanged
		{
			private string _fileName = string.Empty;
			private IList<Column> _columns = new List<Column>();
            private FrameTemplate.TypeFrame _typeFrame;
            private FrameTemplate.FrameSubType _frameSubType;

			public string FileName
			{
				get { return _fileName; }
				set {
					// The name is stored and announced before the read. If the heading line cannot
					// be loaded, the file stays selected, Columns keeps its previous list, and an
					// error is shown.
					this.SetField(ref _fileName, value, nameof(FileName));
					try {
						var columns = new ImportSerializer( App.DbEngine ).LoadHeadingLine( value );
						// A blank Column is placed at index 0 ahead of the file's headings, so
						// each loaded list starts with an empty entry.
						columns.Insert( 0, new Column() );
						Columns = columns;
					}
					catch( System.Exception ) {
						MessageBox.Show( Properties.Resources.CABLES_JOURNAL_UNABLE_TO_IMPORT, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error );
					}
				}
			}

			public IList<Column> Columns {
				get { return _columns; }
				set{ this.SetField( ref _columns, value, nameof(Columns) ); }
			}

			public Scheme Scheme { get; set; }

            public FrameTemplate.TypeFrame TypeFrame { 
                get { return _typeFrame; }
                set {
                    this.SetField(ref _typeFrame, value, nameof(TypeFrame));
                    // IsRoundedFrame is derived from TypeFrame, so its change is raised here as
                    // well.
                    this.OnPropertyChanged(nameof(IsRoundedFrame));
                }
            }

            public CS.BusinessLayer.ParamTables.FrameTemplate.FrameSubType FrameSubType {
                // The sub-type is reported only for RoundingStrength frames. Any other type reads
                // as NotRounded, while the stored value is kept and reappears when the type
                // returns to RoundingStrength.
                get { return (this._typeFrame == FrameTemplate.TypeFrame.RoundingStrength) ? this._frameSubType : FrameTemplate.FrameSubType.NotRounded; }
                set {
                    this.SetField(ref _frameSubType, value, nameof(this.FrameSubType));
                }
            }

            public bool IsRondedFrame {
                get { return (this.TypeFrame == FrameTemplate.TypeFrame.RoundingStrength); }
            }

            public bool IsRoundedFrame
            {
                get { return (this.TypeFrame == FrameTemplate.TypeFrame.RoundingStrength); }
            }
		}

		public ImportCablesJournalDlg()
		{
			// FileName is not set here, so Columns starts as an empty list until a file is chosen.
			this.DataContext = new WindowContext
			{
                Scheme = new Scheme(),
                TypeFrame = FrameTemplate.TypeFrame.Normal,
                FrameSubType = FrameTemplate.FrameSubType.NotRounded
			};
			InitializeComponent();
		}


		public WindowContext DataCtx { get { return (WindowContext)base.DataContext; } }


		void onSelectFileClick( object sender, RoutedEventArgs e )
		{
			var dlg = new Microsoft.Win32.OpenFileDialog();

			dlg.DefaultExt = ".xlsx";
			// Two filter entries, with .xlsx first and default. ShowDialog returns a nullable
			// bool, so only an explicit true applies the file.
			dlg.Filter = "MS Excel Files (*.xlsx)|*.xlsx|MS Excel Files (*.xls)|*.xls";

			// Show open file dialog box
			var result = dlg.ShowDialog();

			// Process open file dialog box results
			if ( result == true ) {
				DataCtx.FileName = dlg.FileName;
			}
		}


		void onStartLoadingClick( object sender, RoutedEventArgs e )
		{
			// A non-null validation error is shown and keeps the dialog open.
			if( DataCtx.Scheme.CablesValidationError != null ) {
				MessageBox.Show( DataCtx.Scheme.CablesValidationError, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand );
				return;
			}

			this.DialogResult = true;
		}


		void onCancelClick( object sender, RoutedEventArgs e ) {
			this.DialogResult = false;
		}
	}
}
