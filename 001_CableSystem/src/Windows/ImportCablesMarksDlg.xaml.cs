/*
 * Collects an Excel file and a column mapping for importing cable marks. Choosing a file sets
 * FileName, whose setter reads the sheet's heading line through ImportSerializer and publishes the
 * columns, with a blank first entry. Start loading closes with true only when the Scheme reports
 * no MarksValidationError.
 */
using CS.BusinessLayer.Excel;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer.Excel;
using System;
using System.Windows;
using Microsoft.Win32;
using Res = CableSystem.Properties.Resources;
using System.Collections.Generic;
using CS.BusinessLayer;

namespace CableSystem.Windows
{
    public partial class ImportCablesMarksDlg : Window
    {
        public ImportCablesMarksDlg()
        {
            DataContext = new WindowContext() { Scheme = new Scheme(), TypeFrame = FrameTemplate.TypeFrame.Normal };
            InitializeComponent();
        }

        public WindowContext DataCtx => (WindowContext)DataContext;

        private void onSelectFileClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xlsx";
            // .xlsx is listed first, so it is the filter the dialog opens with.
            dlg.Filter = "MS Excel Files (*.xlsx)|*.xlsx|MS Excel Files (*.xls)|*.xls";
            // ShowDialog returns a nullable bool; a cancelled dialog leaves FileName unchanged.
            if (dlg.ShowDialog() == true)
                DataCtx.FileName = dlg.FileName;
        }

        private void onStartLoadingClick(object sender, RoutedEventArgs e)
        {
            if (DataCtx.Scheme.MarksValidationError != null)
            {
                MessageBox.Show(DataCtx.Scheme.MarksValidationError, Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Stop);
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
            private string _fileName = String.Empty;
            public string FileName
            {
                get { return _fileName; }
                set
                {
                    // The new name is stored before loading, so a failed load keeps that name
                    // while Columns still holds the previous list.
                    SetField(ref _fileName, value);
                    try
                    {
                        ImportSerializer importSerializer = new ImportSerializer(App.DbEngine);
                        IList<Column> columns = importSerializer.LoadHeadingLine(value);
                        // The blank Column at index 0 provides an empty choice ahead of the real
                        // headings.
                        columns.Insert(0, new Column());
                        Columns = columns;
                    }
                    catch
                    {
                        // Any exception while reading the heading line produces this single
                        // message, and Columns is left unchanged.
                        MessageBox.Show(Res.CABLES_JOURNAL_UNABLE_TO_IMPORT, Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }

            /// <summary>
            /// Starts as an empty list, so bindings have a non-null source before any file is
            /// chosen.
            /// </summary>
            private IList<Column> _columns = new List<Column>();
            public IList<Column> Columns
            {
                get { return _columns; }
                set { SetField(ref _columns, value); }
            }

            public Scheme Scheme { get; set; }
            public FrameTemplate.TypeFrame TypeFrame { get; set; }
        }
    }
}
