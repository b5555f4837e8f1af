/*
 * Builds one text block from the import error list: each error on its own line, or a no-errors
 * note if the list is empty, always followed by the transits configuration note. The text is
 * exposed through WindowContext.Errors for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Res = CableSystem.Properties.Resources;

namespace CableSystem.Windows
{
    public partial class ImportCablesJournalResDlg : Window
    {
        public ImportCablesJournalResDlg(List<String> errors)
        {
            StringBuilder res = new StringBuilder();
            errors.ForEach(x => addString(res, x));

            // The placeholder goes in before the configuration note, so that note always lands on
            // a following line.
            if (res.Length == 0)
                res.Append(Res.CABLES_JOURNAL_NO_ERRORS);
            addString(res, Res.CABLES_JOURNAL_TRANSITS_CONFIG);
            DataContext = new WindowContext() { Errors = res.ToString() };
            InitializeComponent();
        }

        /// <summary>
        /// A line break is written only between entries. For errors "a" and "b" the result is "a",
        /// "b", then the note, one per line, with no leading break.
        /// </summary>
        private void addString(StringBuilder res, String error)
        {
            if (res.Length > 0)
                res.AppendFormat("\r\n{0}", error);
            else
                res.Append(error);
        }

        private void onCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public class WindowContext
        {
            public String Errors { get; set; }
        }
    }
}
