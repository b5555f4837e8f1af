/*
 * Shows the project specification as a preview: a first summary page, then one FramePage for each
 * active transit, with every page's content container recorded in order. PDF, XPS and printing
 * share a split-and-restore cycle. splitPages moves the containers' elements onto footered report
 * pages collected in _pages and _exportContent, the pages are written or printed, and
 * restorePages, called from a finally block, moves the elements back and empties both lists. This
 * keeps the preview intact and lets the next export start clean. XLSX export runs on a
 * BackgroundWorker and DXF export asks for drawing options first; both use MainContext's current
 * project rather than the constructor argument. Each file written is then opened with its
 * associated application.
 */
using CableSystem.Entity;
using CS.DataLayer.PgSql;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using Microsoft.Win32;
using NLog;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Drawing.Imaging;
using CS.DataLayer.Excel;
using CS.DataLayer;
using CS.DataLayer.Drawings;
using CS.Engine;
using AppMain = CableSystem.Windows.MainWindow;
using CS.UILayer;

namespace CableSystem.Reporting
{
    /// <summary>
    /// Логика взаимодействия для PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : Window
    {
        /// <summary>
        /// Language for all localized text; it is also passed to pages, serializers and dialogs.
        /// </summary>
        private Language _language;
        /// <summary>
        /// Контейнеры содержимого страниц спецификации
        /// </summary>
        private IList<StackPanel> _reportContent = new List<StackPanel>();
        /// <summary>
        /// Split results from splitPages, kept so restorePages can return the elements to their
        /// containers.
        /// </summary>
        private IList<ExportElement> _exportContent = new List<ExportElement>();
        /// <summary>
        /// Every report page from the last split, in document order: the first page, then the
        /// transits.
        /// </summary>
        private List<ReportPage> _pages = new List<ReportPage>();

        /// <summary>
        /// Спецификация
        /// </summary>
        /// <param name="project">Проект системы</param>
        /// <param name="language">Язык документа</param>
        public PreviewWindow(Project project, Language language)
        {
            InitializeComponent();
            _language = language;

            // Фиксированная ширина документа
            firstPage.Width = 816;

            // The out argument always assigns totalWeight, so this initial zero never reaches
            // SetData.
            decimal totalWeight = 0.0m;
            // получение массива доп. комплектации проекта
            var info = Specification.GetInfo(project, out totalWeight, language);

            // первая страниица
            firstPage.SetData(project, info, totalWeight, language);
            // The first page's container is recorded first, so it is split and paged before the
            // transit pages.
            _reportContent.Add(firstPage.reportContainer);

            // остальные страницы
            foreach (var transit in project.ActiveTransits)
            {
                // Each transit gets its own weight and its own extra-equipment list.
                totalWeight = 0.0m;
                // получение массива доп. комплектации проема
                var trInfo = Specification.GetInfo(transit, out totalWeight, language);

                // Width is set in the initializer because SetData copies it into the page's
                // container; 816 matches the first page.
                var framepage = new FramePage(language)
                {
                    Width = firstPage.Width,
                    Background = Brushes.White
                };
                framepage.SetData(transit, trInfo, totalWeight);
                // The page is shown in the preview body, and its container joins the export list
                // in the same order.
                reportBody.Children.Add(framepage);
                _reportContent.Add(framepage.reportContainer);
            }
        }

        #region EXPORT COMMAND HANDLERS

        /// <summary>
        /// The PDF and XPS handlers differ only in the flag passed to the shared routine.
        /// </summary>
        private void ExportPdfExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            exportPdfXps(true);
        }

        private void ExportXpsExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            exportPdfXps(false);
        }

        /// <summary>
        /// Asks for a target file, splits the content into pages, writes them as PDF or XPS and
        /// opens the result. A cancelled dialog returns before any split; the finally block still
        /// runs, but restorePages then finds empty lists. An IOException or LimitPdfPageException
        /// is shown in a message box. Any other exception propagates after the restore.
        /// </summary>
        private void exportPdfXps(bool isPdf)
        {
            try
            {
                var saveFileDlg = new SaveFileDialog { Filter = isPdf ? "Portable Document Format (*.pdf)|*.pdf" : "XML Paper Specification file (*.xps)|*.xps" };
                if (saveFileDlg.ShowDialog() != true)
                {
                    return;
                }

                // Splitting takes the elements out of the preview containers, so everything after
                // this point relies on the finally block to put them back.
                var reportSize = splitPages();

                //now save
                if (File.Exists(saveFileDlg.FileName))
                {
                    // An existing file is deleted first. If the file is locked, the IOException is
                    // reported and nothing is written.
                    File.Delete(saveFileDlg.FileName);
                }
                // Every page is written at the size measured from the first page.
                Report.ExportPagesAsPdfXps(isPdf, saveFileDlg.FileName, _pages, reportSize);

                //start with associated application
                Process.Start(new ProcessStartInfo(saveFileDlg.FileName) { UseShellExecute = true });
            }
            catch (IOException ex)
                {
                    MessageBox.Show(this, ex.Message, "Ошибка (IOException)");
            }
            catch (LimitPdfPageException ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message, "Ошибка (LimitPdfPageException)");
            }
            finally
            {
                restorePages();
            }
        }

        /// <summary>
        /// Moves the elements of every container onto pages with the footer and returns the page
        /// size; restorePages puts them back.
        /// </summary>
        private Size splitPages()
        {
            // The footer DataTemplate is read from the window resources under the key "footer" and
            // passed to every container split.
            var footerTemplate = (DataTemplate)Resources["footer"];

            // Resetting the static counter before splitting keeps a value left by an earlier
            // export from carrying over.
            Report.pageNumber = 1;
            // One page size, measured from the first page's container with the default margin in
            // portrait, is used for every container.
            var reportSize = Report.GetReportSize(firstPage.reportContainer, Report.defaultMargin, ReportOrientation.Portrait);
            
            foreach (var container in _reportContent)
            {
                // Margins are 25 left and top, 0 right and 55 bottom. The container's DataContext
                // goes along with the container.
                var exportElement = Report.GetPagesForContainer(container, container.DataContext, reportSize,
                    new Thickness(25, 25, 0, 55),
                    ReportOrientation.Portrait, footerTemplate: footerTemplate);
                _exportContent.Add(exportElement);
                // Pages from all containers are appended in container order, giving one continuous
                // document.
                _pages.AddRange(exportElement.reportPages);
            }
            return reportSize;
        }

        /// <summary>
        /// Returns the elements to the containers they were split from, then empties both lists for
        /// the next split.
        /// </summary>
        private void restorePages()
        {
            foreach (var element in _exportContent)
            {
                // Pages are cleared first because a WPF element can have only one parent; adding
                // it back while a page still holds it would throw.
                element.reportPages.ForEach(reportPage => reportPage.ClearChildren());
                // Elements are re-added in their stored order, which rebuilds the original
                // sequence in the container.
                element.reportElements.ForEach(elm => element.reportContainer.Children.Add(elm));

                // Forces an immediate measure and arrange of the container, before the window
                // renders again.
                element.reportContainer.UpdateLayout();
            }
            _exportContent.Clear();
            _pages.Clear();
        }

        /// <summary>
        /// The chosen file is deleted up front, so a locked file is reported before the background
        /// export starts. args.Parameter must be a bool that selects the short form; otherwise the
        /// cast in DoWork throws, and the error is shown on completion.
        /// </summary>
        private void ExportXlsxExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var saveFileDlg = new SaveFileDialog { Filter = Properties.Resources.XLSX_EXPORT_FILTER };
            if (saveFileDlg.ShowDialog() != true)
            {
                return;
            }
            try
            {
                if (File.Exists(saveFileDlg.FileName))
                {
                    File.Delete(saveFileDlg.FileName);
                }
            }
            catch (IOException ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread, so the completion handler can show message boxes.
            var backgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true };
            backgroundWorker.RunWorkerCompleted += onProjectExportCompleted;
            backgroundWorker.DoWork += (s, e) =>
            {
                // The file name arrives as the worker argument; anything else leaves Result null,
                // and the completion handler then does nothing.
                if (!(e.Argument is string filename))
                {
                    return;
                }

                var exporter = new ExportProjectSerializer(App.DbEngine)
                {
                     Project = MainContext.Instance.Project, Language = _language, IsShort = (bool)args.Parameter
                };
                exporter.SaveProject(filename);

                // The exporter is returned as the result so the completion handler can open the
                // file it names.
                e.Result = exporter;
            };
            // Returns at once; the window stays usable while the file is written.
            backgroundWorker.RunWorkerAsync(saveFileDlg.FileName);
        }

        /// <summary>
        /// A failed export shows its error; a null result means DoWork returned early, so nothing
        /// is opened.
        /// </summary>
        private void onProjectExportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            var exporter = e.Result as ExportProjectSerializer;
            if (exporter == null)
            {
                return;
            }

            // The file opened is the one the exporter names, not the dialog's entry.
            Process.Start(new ProcessStartInfo(exporter.FileName) { UseShellExecute = true });
        }

        /// <summary>
        /// Runs the drawing options dialog, then the file dialog, then DxfSerializer.Save with the
        /// frame chosen in the options. Cancelling either dialog ends without writing. A false
        /// result from Save shows a message and skips opening the file.
        /// </summary>
        private void ExportDxfExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            try
            {
                var drOptionDlg = new DrawingOptionsDlg { Owner = this };
                drOptionDlg.ShowDialog();
                if (drOptionDlg.DialogResult != true)
                    {
                        return;
                    }

                var saveFileDlg = new SaveFileDialog {Filter = "Drawing eXchange Format (*.dxf)|*.dxf"};
                if (saveFileDlg.ShowDialog() == true)
                {
                    //now save
                    if (File.Exists(saveFileDlg.FileName))
                    {
                        File.Delete(saveFileDlg.FileName); //Delete file if exists
                    }

                    var project = MainContext.Instance.Project;

                    // The wait cursor is reset to the arrow on both the failure path and the
                    // success path.
                    Mouse.SetCursor(Cursors.Wait);

                    var serializer = new DxfSerializer(App.DbEngine) { Language = _language };
                    if (!serializer.Save(saveFileDlg.FileName, project, drOptionDlg.DrawingCtx.SelectedFrame))
                    {
                        MessageBox.Show(Properties.Resources.PROJECT_UNABLE_TO_SAVE_DXF,
                            Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand);
                        Mouse.SetCursor(Cursors.Arrow);
                        return;
                    }

                    Mouse.SetCursor(Cursors.Arrow);
                    Process.Start(new ProcessStartInfo(saveFileDlg.FileName) { UseShellExecute = true });
                }
            }
            catch (IOException ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

        /// <summary>
        /// Prints all split pages or a user page range through the system print dialog, and
        /// restores the preview in the finally block.
        /// </summary>
        private void PrintExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            try
            {
                var printDialog = new System.Windows.Controls.PrintDialog
                {
                    PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages,
                    UserPageRangeEnabled = true
                };

                if (printDialog.ShowDialog() != true)
                    return;
                
                var project = MainContext.Instance.Project;
                // The split fills _pages before the range is read, so the range indexes into every
                // page.
                splitPages();
                IEnumerable<ReportPage> pages = _pages;
                if (printDialog.PageRangeSelection == System.Windows.Controls.PageRangeSelection.UserPages)
                {
                    var range = printDialog.PageRange;
                    // PageFrom and PageTo are 1-based and inclusive: a range of 2 to 4 skips 1
                    // page and takes 3. A range past the last page just yields fewer pages,
                    // because Skip and Take do not throw.
                    pages = _pages.Skip(range.PageFrom - 1).Take(range.PageTo - range.PageFrom + 1);
                }
                // Pages larger than the printer's sheet are scaled down to it.
                var sheet = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
                // The project name becomes the print job description.
                printDialog.PrintDocument(Report.GetDocument(pages, sheet).DocumentPaginator, project.Name);
            }
                catch (IOException ex)
                {
                    System.Windows.MessageBox.Show(this, ex.Message, "Ошибка (IOException)");
                }
            catch (LimitPdfPageException ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message, "Ошибка (LimitPdfPageException)");
            }
            finally
            {
                restorePages();
            }
        }

        /// <summary>
        /// Opens the drawing settings dialog modally for the current project; only an IOException
        /// is caught here.
        /// </summary>
        private void DrawingSettingsExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            try
            {
                var dlg = new DrawingSettingsDlg(MainContext.Instance.Project, _language) { Owner = this };
                dlg.ShowDialog();
            }
            catch (IOException ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message, "Ошибка (IOException)");
            }
        }
    }    
}
