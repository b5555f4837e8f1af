/*
 * Runs the main application window: it builds the language menu, shows the settings dialog once
 * after the first render, and handles the routed menu commands for the current project held in
 * MainContext.Instance.Project. Before a new, opened or imported project replaces the current one,
 * and before the window closes, saveProjectAndContinue runs; it asks whether to save local changes
 * and can stop the action. Saving tries a database update and falls back to a merge when the
 * update reports a conflict. Cable journal import and export run on a BackgroundWorker, and the
 * import works on a copy that replaces the current project only when the worker completes.
 * Transits are copied and pasted through a temporary binary file whose path is placed on the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using CableSystem.Properties;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Model;
using CS.DataLayer;
using CS.UILayer;
using CS.DataLayer.Excel;
using CS.BusinessLayer;
using MessageBox = System.Windows.MessageBox;
using CableSystem.Reporting;
using NLog;
using System.Data.Common;
using System.Linq;
using System.Text;
using CS.Engine;
using CS.Engine.Serialization;
using CableSystem.View;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace CableSystem.Windows {

    /// <remarks>
    /// Класс, используемый для представления основного окна приложения.
    /// </remarks>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set once the startup settings dialog has closed, so later OnContentRendered calls do not
        /// open it again.
        /// </summary>
        bool _shown;
        // Copy writes the transit into this folder of the temp path; paste takes only its files.
        const string BIN_FORMAT = "mks";

        /// <summary>
        /// App.InitLanguages must run before fillLanguageMenu, because the menu reads App.Languages
        /// and App.Language; the LanguageChanged subscription keeps the menu check marks in step
        /// with later changes.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // Инициализируем список установленных локализаций...
            App.InitLanguages();
            // Берем текущую локализацию (культуру) и отмечаем ее в меню локализаций. Подписываемся на события изменения.
            App.LanguageChanged += onLanguageChanged;
            fillLanguageMenu();

            // Уведомляем об изменении заголовка приложения
            MainContext.Instance.OnPropertyChanged("AppTitle");
        }

        // Создаем меню выбора локализации
        void fillLanguageMenu()
        {
            CultureInfo currCulture = App.Language.CultureInfo;

            // Clearing first means a repeated call rebuilds the menu instead of adding duplicate
            // items.
            menuLanguage.Items.Clear();
            // Выставляем и обновляем язык в меню
            foreach (Language lang in App.Languages)
            {
                var culture = lang.CultureInfo;
                var item = new System.Windows.Controls.MenuItem();
                var name = culture.NativeName;

                // Only the first character of the native name is upper-cased, for example
                // "русский" becomes "Русский".
                item.Header = char.ToUpper(name[0]) + name.Substring(1);
                // The CultureInfo stored in Tag is what onChangeLanguage and onLanguageChanged
                // read back to identify the item.
                item.Tag = culture;
                item.IsChecked = culture.Equals(currCulture);
                item.Click += onChangeLanguage;
                menuLanguage.Items.Add(item);
            }
        }

        /// <summary>
        /// Recomputes every check mark from the current App.Language; an item whose Tag is not a
        /// CultureInfo ends up unchecked.
        /// </summary>
        void onLanguageChanged(object sender, EventArgs e)
        {
            var langCulture = App.Language.CultureInfo;

            foreach(System.Windows.Controls.MenuItem mi in menuLanguage.Items)
            {
                var culture = mi.Tag as CultureInfo;
                mi.IsChecked = (culture != null) && culture.Equals(langCulture);
            }
            // Необходимо перезарузить тайтл, т.к. он локилизуемый
            MainContext.Instance.OnPropertyChanged("AppTitle");
        }

        /// <summary>
        /// Only asks App to switch the language; the check marks and title are updated afterwards
        /// by onLanguageChanged.
        /// </summary>
        void onChangeLanguage(object sender, EventArgs e)
        {
            var menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null) {
                var newCultInfo = menuItem.Tag as CultureInfo;
                if (newCultInfo != null) {
                    App.SetLanguage(newCultInfo, false);
                }
            }
        }

        // Окно свойств показывается только один раз
        protected override void OnContentRendered(EventArgs e)
        {
            // The base call runs first so the normal ContentRendered handling is not skipped, even
            // after the first render.
            base.OnContentRendered(e);
            if (_shown) return;
            // Переходим к окну свойств
            SettingsWindow dlg = new SettingsWindow();
            dlg.Owner = this;
            dlg.CenterToOwner();
            dlg.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the flag is set only after the user
            // leaves the settings.
            _shown = true;
        }

#region Команды меню

        /// <summary>
        /// Writes the current project as XML to a file the user picks; the proposed name is the
        /// project name plus ".xml", for example "Ship1.xml".
        /// </summary>
        void onProjectExport(object sender, ExecutedRoutedEventArgs args)
        {
            var dlg = new SaveFileDialog();
            dlg.FileName = string.Format("{0}.{1}", MainContext.Instance.Project.Name, "xml");
            dlg.Filter = Properties.Resources.PROJECT_IMPORT_EXPORT_FILTER;

            if (dlg.ShowDialog() != true)
                return;

            try {
                // Any existing file at the chosen path is removed before a new one is created.
                if (File.Exists(dlg.FileName)) File.Delete(dlg.FileName);
                var ser = new XmlSerializer(typeof(Project));
                string xml;
                using (var fileStream = File.Create(dlg.FileName)) {
                    // The whole project is serialized into a string first and then written as
                    // UTF-8 bytes to the file stream.
                    using (var stream = new StringWriter()) {
                        ser.Serialize(stream, MainContext.Instance.Project);
                        xml = stream.ToString();

                        Byte[] bytes = (new UTF8Encoding(true)).GetBytes(xml);
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                }
            } catch {
                // Any failure during deletion, serialization or writing ends here with a single
                // generic error message.
                MessageBox.Show(Properties.Resources.PROJECT_UNABLE_TO_EXPORT, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Весь текущий проект заменяется импортированным
        void onProjectImport(object sender, ExecutedRoutedEventArgs args) {
            // The current project is offered for saving first; Cancel or a failed save stops the
            // import before the file dialog opens.
            if (!saveProjectAndContinue())
                return;

            var dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.PROJECT_IMPORT_EXPORT_FILTER;
            if (dlg.ShowDialog() != true)
                return;

            try {
                var ser = new XmlSerializer(typeof(Project));
                using (var fileStream = File.OpenRead(dlg.FileName)) {
                    // The second argument makes the reader detect the encoding from a byte order
                    // mark in the file.
                    var streamReader = new StreamReader(fileStream, true);
                    var project = (Project)ser.Deserialize(streamReader);
                    // The project name comes from the file name, so importing "Ship1.xml" yields a
                    // project named "Ship1".
                    project.Name = Path.GetFileNameWithoutExtension(dlg.FileName);
                    // The steps that follow prepare the deserialized object in order: links are
                    // rebuilt, shared templates are bound, each transit is synced with database
                    // data, and the unpersist calls run, all before the project is assigned to
                    // MainContext.
                    project.UpdateLinks();
                    project.UpdateTemplates(MainContext.Instance.Templates);
                    // ToList takes a snapshot of the transits, and each one is passed in turn to
                    // SyncTransitWithGlobalData.
                    project.Transits.ToList().ForEach(new DBTransitSerializer(App.DbEngine).SyncTransitWithGlobalData);
                    project.UnPersist();
                    project.UnPersistCablesMarks();
                    project.Templates = MainContext.Instance.Templates;
                    MainContext.Instance.Project = project;

                    // The settings dialog opens so the user can review the newly imported project.
                    var wnd = new SettingsWindow() { Owner = this };
                    wnd.CenterToOwner();
                    wnd.ShowDialog();
                }
            }
            catch (Exception e) {
                MessageBox.Show(Properties.Resources.PROJECT_UNABLE_TO_IMPORT, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The target file is deleted on the UI thread first, so a locked or protected file stops
        /// the export before any background work starts.
        /// </summary>
        void onCablesJournalExport(object sender, ExecutedRoutedEventArgs args)
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = Properties.Resources.CABLES_JOURNAL_EXPORT_FILTER;
            if (dlg.ShowDialog() != true)
                return;
            try {
                if (File.Exists(dlg.FileName)) File.Delete(dlg.FileName);
            } catch (IOException e) {
                MessageBox.Show(e.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The progress handler is subscribed but has an empty body, so reported progress has
            // no visible effect.
            var worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.ProgressChanged += onCablesJournalProgressChanged;
            worker.RunWorkerCompleted += onCablesJournalExportCompleted;
            // This body runs on a worker thread; the serializer placed in e.Result is what
            // onCablesJournalExportCompleted later uses to open the file.
            worker.DoWork += (s, e) => {
                var filePath = e.Argument as string;
                if (filePath == null)
                    return;
                var ser = new ExportSerializer() { Project = MainContext.Instance.Project, Language = App.Language };
                ser.SaveCables(filePath);
                e.Result = ser;
            };
            // The chosen file name is passed as the worker argument and read back as e.Argument.
            worker.RunWorkerAsync(dlg.FileName);
        }

        /// <summary>
        /// An exception thrown in DoWork arrives here as e.Error and is shown as a message; a
        /// missing result, such as when the argument was not a string, ends quietly.
        /// </summary>
        void onCablesJournalExportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null) {
                MessageBox.Show(e.Error.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var ser = e.Result as ExportSerializer;
            if (ser == null)
                return;
            // With UseShellExecute the saved journal opens in whatever application the system
            // associates with its file type.
            Process.Start(new ProcessStartInfo(ser.FileName) { UseShellExecute = true });
        }

        /// <summary>
        /// The import dialog collects the file name, scheme and frame type and subtype, which the
        /// worker receives as a WindowContext.
        /// </summary>
        void onCablesJournalImport(object sender, ExecutedRoutedEventArgs args)
        {
            var dlg = new ImportCablesJournalDlg() { Owner = this };
            dlg.ShowDialog();
            if (dlg.DialogResult != true)
                return;

            var worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.ProgressChanged += onCablesJournalProgressChanged;
            worker.RunWorkerCompleted += onCablesJournalImportCompleted;
            // The worker fills a copy of the project, so the current project stays untouched while
            // the import runs and is left as it was if the import fails.
            var project = new Project(MainContext.Instance.Project); // Осторожно! project - только копия!
            worker.DoWork += (s, e) => {
                var ctx = e.Argument as ImportCablesJournalDlg.WindowContext;
                if (ctx == null)
                    return;
                var ser = new ImportSerializer(App.DbEngine) { Project = project };
                ser.LoadCables(ctx.FileName, ctx.Scheme);
                // After the cables load, AutoFit runs on the copy using the frame type and subtype
                // chosen in the dialog.
                project.AutoFit(ctx.TypeFrame, ctx.FrameSubType);
                e.Result = ser;
            };
            worker.RunWorkerAsync(dlg.DataCtx);
        }

        void onCablesJournalImportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null) {
                MessageBox.Show(e.Error.Message, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var ser = e.Result as ImportSerializer;
            if (ser == null)
                return;
            // The filled copy replaces the current project only here, after DoWork succeeded and
            // returned its serializer.
            MainContext.Instance.Project = ser.Project; // Осторожно! ser.Project - уникальный проект!
            // Errors collected during loading are listed to the user after the project has already
            // been swapped.
            new ImportCablesJournalResDlg(ser.Errors) { Owner = this }.ShowDialog();
        }

        void onCablesJournalProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }


        void CloseAppExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Closing is cancelled when the user picks Cancel or the save fails; otherwise the whole
        /// application is shut down.
        /// </summary>
        void onClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !saveProjectAndContinue();
            if (!e.Cancel)
                Application.Current.Shutdown();
        }

        void onNewFile(object sender, ExecutedRoutedEventArgs args)
        {
            if (!saveProjectAndContinue()) return;
            CreateNewProject();
        }

        /// <summary>
        /// The new project shares the global templates, gets its translations from the database,
        /// and then opens the settings dialog for the user to fill in.
        /// </summary>
        public void CreateNewProject() {
            MainContext.Instance.Project = new Project() { Templates = MainContext.Instance.Templates };
            new DBProjectSerializer(App.DbEngine).InitTranslations(MainContext.Instance.Project);

            SettingsWindow dlg = new SettingsWindow();
            dlg.Owner = this;
            dlg.CenterToOwner();
            dlg.ShowDialog();
        }

        void onDeleteProject(object sender, ExecutedRoutedEventArgs args)
        {
            // The same dialog class serves saveAsProject, which passes true as the second
            // argument.
            ProjectActionDlg dlg = new ProjectActionDlg(MainContext.Instance.Project, false);
            dlg.ShowDialog();
        }

        void onOpenProject(object sender, ExecutedRoutedEventArgs args)
        {
            // Если проект не окончательно записан - сохраняем
            if (!saveProjectAndContinue())
                return;

            OpenProjectDlg dlg = new OpenProjectDlg();
            // The current project is replaced only when the dialog returns true and a project was
            // actually selected.
            if (dlg.ShowDialog() == true && dlg.SelectedProject != null) {
                // Назначаем новый текущий проект
                var dictCtx = new Dictionary<string, object>();
                // The project serializer receives the shared templates through this context
                // dictionary under the "templates" key.
                dictCtx["templates"] = MainContext.Instance.Templates; // Обязательно!!!
                var ser = new DBProjectSerializer(App.DbEngine, dictCtx);

                // The "as" cast leaves the current project null if the serializer returns
                // something that is not a Project; the Save commands then disable themselves.
                MainContext.Instance.Project = ser.GetEntity(dlg.SelectedProject.Id) as Project;
            }

        }

        void SaveAsFileExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var project = MainContext.Instance.Project;
            if (project == null)
                return;
            saveAsProject(project);
        }

        void SaveFileExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var project = MainContext.Instance.Project;
            if (project == null)
                return;
            saveProject(project);
        }

        void SaveFileCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = MainContext.Instance.Project != null;
        }

        void SaveAsFileCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = MainContext.Instance.Project != null;
        }

        /// <summary>
        /// Returns whether the caller may continue. It returns true for an unmodified project, for
        /// the answer No, or after a successful save. It returns false for Cancel or a failed save.
        /// </summary>
        bool saveProjectAndContinue() {
            var project = MainContext.Instance.Project;
            // Если проект не окончательно записан - сохраняем
            if (!project.IsModifiedLocally)
                return true;
            var answ = MessageBox.Show(string.Format(Properties.Resources.PROJECT_SAVE_CHANGES_TEMPLATE, project.Name),
                                       Properties.Resources.APP_TITLE, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (answ == MessageBoxResult.Cancel)
                return false;
            if (answ == MessageBoxResult.No)
                return true;
            return saveProject(project);
        }

        /// <summary>
        /// A project that was never persisted and still has its default name is routed to save-as.
        /// Otherwise a database update is tried. If Update returns false, the user is asked whether
        /// to merge with the version already in the database. The merge result is reported, and the
        /// settings dialog reopens when the project is left in a conflicted state or the merge
        /// changed its version.
        /// </summary>
        bool saveProject(Project project) {
            try {
                if (!project.IsPersisted && project.IsDefaultName) {
                    return saveAsProject(project);
                }
                var ser = new DBProjectSerializer(App.DbEngine);
                // Пробуем UPDATE (в случае конфликта - спрашиваем)
                if (ser.Update(project))
                    return true;
                if (MessageBox.Show(Properties.Resources.ERROR_UPDATE_ENTITY, Properties.Resources.APP_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    return false;
                // !!! На случай если в БД уже появилась более свежая версия этого же проекта - просто мержим текущий проект с последней версией БД !!!
                var oldVersion = project.Version;
                var res = ser.Merge(project);
                MessageBox.Show(res ? Properties.Resources.SUCCESS_MERGE_ENTITY : Properties.Resources.ERROR_MERGE_ENTITY, Properties.Resources.APP_TITLE, MessageBoxButton.OK, res ? MessageBoxImage.Information : MessageBoxImage.Stop);
                // Показываем пользователю диалог проекта для его пересмотра
                if (project.IsConflictedState || oldVersion != project.Version) {
                    // Passing null arguments works because SettingsProjectExecuted does not read
                    // them.
                    SettingsProjectExecuted(this, null);
                }
                return res;
            }
            catch (DbException e) {
                LogManager.GetCurrentClassLogger().Debug(e);
                // A database message containing "projectname", matched without regard to case, is
                // shown as a project-name uniqueness error; any other database error gets a
                // generic message.
                MessageBox.Show(e.Message.ToLower().Contains("projectname") ? string.Format(Properties.Resources.ERROR_PROJECT_NAME_UNIQUE_TEMPLATE, project.Name) : Properties.Resources.ERROR_UNKNOWN_DB_PROBLEM, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Success is reported only when the project action dialog closes with DialogResult true;
        /// closing it any other way counts as not saved.
        /// </summary>
        bool saveAsProject(Project project)
        {
            try
            {
                // Здесь регистрация сохраняемого проекта маскимально гибкая и предоставляет пользоватню сохранить проект как под новым именем
                // так и осуществить перезапись уже существующего проекта.
                ProjectActionDlg saveDlg = new ProjectActionDlg(MainContext.Instance.Project, true);
                saveDlg.ShowDialog();
                return saveDlg.DialogResult == true;
            }
            catch (DbException e) {
                LogManager.GetCurrentClassLogger().Debug(e);
                MessageBox.Show(e.Message.ToLower().Contains("projectname") ? string.Format(Properties.Resources.ERROR_PROJECT_NAME_UNIQUE_TEMPLATE, project.Name) : Properties.Resources.ERROR_UNKNOWN_DB_PROBLEM, Properties.Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        void ProjectCablesExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var wnd = new ProjectCablesWindow(MainContext.Instance.Project) { Owner = this };
            wnd.ShowDialog();
        }

        /// <summary>
        /// The frame dialog's context supplies the template, grid size, margins, materials and
        /// flange-hole flag for the new transit, which is then added to the current project.
        /// </summary>
        void CreateTransitExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var wnd = new FrameParamsWindow();
            wnd.Owner = this;
            if (wnd.ShowDialog() != true)
                return;
            var ctx = (FrameParamsWindow.WindowContext)wnd.DataContext;
            var project = MainContext.Instance.Project;
            var transit = new Transit(MainContext.Instance.Project, ctx.SelectedTemplate, ctx.Rows, ctx.Columns, ctx.MarginX, ctx.MarginY) {
                FrameMaterial = ctx.SelFrameMaterial, RVOMaterial = ctx.SelFrameMaterial, AnchorsMaterial = ctx.SelAnchorsMaterial, BlocksMaterial = ctx.SelBlocksMaterial, IsFlangeHoles = ctx.IsFlangeHoles
            };
            project.AddTransit(transit);
        }

        void RemoveTransitExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            MainContext.Instance.DeleteTransit(transit);
        }

        /// <summary>
        /// The clipboard holds only the path text; the serialized transit itself lives in a
        /// randomly named file under the temp folder, which is created if missing.
        /// </summary>
        void CopyTransitExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            var tempDir = Path.Combine(Path.GetTempPath(), BIN_FORMAT);
            var tempPath = Path.Combine(tempDir, Path.GetRandomFileName());
            Directory.CreateDirectory(tempDir);
            Clipboard.Clear();
            Clipboard.SetDataObject(tempPath);
            using (var stream = File.Create(tempPath)) {
                BinarySerializer.Serialize(transit, stream);
            }
        }

        /// <summary>
        /// Pasting reverses CopyTransitExecuted. The deserialized transit is reattached to the
        /// current project and goes through the same link, template, database sync and unpersist
        /// steps as project import. It then gets a unique name before it is added. The temp file is
        /// not deleted, so the same copy can be pasted again.
        /// </summary>
        void InsertTransitExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var project = MainContext.Instance.Project;
            var tempPath = Clipboard.GetText();
            if (!File.Exists(tempPath))
                return;
            using (var stream = File.OpenRead(tempPath)) {
                var transit = BinarySerializer.Deserialize<Transit>(stream);
                transit.Project = project;
                transit.UpdateLinks();
                transit.UpdateTemplates(MainContext.Instance.Templates);
                var transSer = new DBTransitSerializer(App.DbEngine);
                transSer.SyncTransitWithGlobalData(transit);
                transit.UnPersist();
                transit.Name = project.UniqueTransitName;
                project.AddTransit(transit);
            }
        }

        void ParamsFrameExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            var wnd = new FrameParamsWindow(transit);
            wnd.Owner = this;
            if (wnd.ShowDialog() != true)
                return;
            var ctx = (FrameParamsWindow.WindowContext)wnd.DataContext;
            // SetFrame applies the geometry from the dialog first; the flag and materials are then
            // assigned one by one.
            transit.SetFrame(ctx.SelectedTemplate, ctx.Rows, ctx.Columns, ctx.MarginX, ctx.MarginY);
            transit.IsFlangeHoles = ctx.IsFlangeHoles;
            transit.FrameMaterial = ctx.SelFrameMaterial;
            transit.AnchorsMaterial = ctx.SelAnchorsMaterial;
            transit.BlocksMaterial = ctx.SelBlocksMaterial;
        }

        void ParamsAssemblyExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            var wnd = new AssemblyParamsWindow(transit);
            wnd.Owner = this;
            if (wnd.ShowDialog() != true)
                return;
            var ctx = (AssemblyParamsWindow.WindowContext)wnd.DataContext;
            transit.Assembly = ctx.SelectedAssembly;
            transit.RVOMaterial = ctx.SelRVOMaterial;
            // An empty depth field in the dialog falls back to Transit.DEFAULT_RVO_DEPTH.
            transit.DepthRVO = ctx.DepthRVO.HasValue ? ctx.DepthRVO.Value : Transit.DEFAULT_RVO_DEPTH;
        }

        void TransitCablesExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            var wnd = new TransitCablesWindow(transit) { Owner = this };
            wnd.ShowDialog();
        }

        void TransitAutoFillExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            var wnd = new AutoFillWindow(transit) { Owner = this };
            wnd.ShowDialog();
        }

        void TransitClearFillingExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var transit = getTransit(args);
            if (transit == null)
                return;
            // Filling is cleared only after the user explicitly answers Yes to the warning.
            if (MessageBox.Show(Properties.Resources.AUTOFILL_CLEAR_WARNING, Properties.Resources.APP_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            new AutoFill(transit).Clear();
        }

        /// <summary>
        /// The command parameter may be a drawing context or a transit itself; any other parameter
        /// yields null, which makes every caller return without action.
        /// </summary>
        Transit getTransit(ExecutedRoutedEventArgs args) {
            var ctx = args.Parameter as TransitDrawingCtx;
            if (ctx != null)
                return ctx.Transit;
            return args.Parameter as Transit;
        }

        void OpenMarksExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var wnd = new MarksCablesDlg();
            wnd.ShowDialog();
        }

        /// <summary>
        /// The command parameter is a language code. If no database language matches it, the first
        /// language is used. If the database has no languages, null is passed to the preview
        /// window.
        /// </summary>
        void SpecPreviewExecuted(object sender, ExecutedRoutedEventArgs args) {
            // Выставляем язык по умолчанию - меню не дает выбирать несуществующие языки!
            var serializer = new DBLanguageSerializer(App.DbEngine);
            var langs = serializer.GetLanguages();
            var langEnt = serializer.GetLanguages().FirstOrDefault(x => x.Code.Equals(args.Parameter));
            if (langEnt == null && langs.Count > 0)
                langEnt = langs[0];
            var wnd = new PreviewWindow(MainContext.Instance.Project, langEnt);
            wnd.ShowDialog();
        }

        void SpecPreviewCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var project = MainContext.Instance.Project;
            // Preview is enabled only when the project has at least one active transit.
            args.CanExecute = project != null && project.ActiveTransits.Count > 0;
        }

        // Набор команд, завязанных на транзитах
        void CanFrameEditCommands(object sender, CanExecuteRoutedEventArgs args)
        {
            var project = MainContext.Instance.Project;
            // All frame-editing commands are enabled as soon as the project has any transit.
            args.CanExecute = project != null && project.Transits.Count > 0;
        }

        void CanInsertFrameCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            var path = Clipboard.GetText();
            // Paste is enabled only when the clipboard text names an existing file directly inside
            // the temp folder used by CopyTransitExecuted; a file in any other folder is rejected.
            args.CanExecute = !string.IsNullOrEmpty(path) && File.Exists(path) && Path.GetDirectoryName(path) == Path.Combine(Path.GetTempPath(), BIN_FORMAT);
        }

        void ToCapModuleExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // The direct cast relies on CanSwapTypeModuleExecuted having enabled the command only
            // for a Module parameter.
            var module = (Module)args.Parameter;
            module.Type = TypeModule.Cap;
        }

        void ToSealingModuleExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var module = (Module)args.Parameter;
            module.Type = TypeModule.Sealing;
        }

        void CanSwapTypeModuleExecuted(object sender, CanExecuteRoutedEventArgs args)
        {
            var module = args.Parameter as Module;
            // Swapping the module type is allowed only for a Module whose template SizeY is
            // greater than 10.
            args.CanExecute = module != null && (module.Template.SizeY > 10);
        }


        void SettingsProjectExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            var wnd = new SettingsWindow() { Owner = this };
            wnd.CenterToOwner();
            wnd.ShowDialog();
        }

        void AboutExecuted(object sender, ExecutedRoutedEventArgs args) {
            var wnd = new AboutWindow { Owner = this };
            wnd.ShowDialog();
        }

        void onKeyDown(object sender, KeyEventArgs e) {
            // Escape is handled only while the transit view panel is visible; any other key, or a
            // hidden panel, leaves the event unhandled so it keeps routing.
            if (transitViewDocPanel.Visibility != Visibility.Visible || e.Key != Key.Escape) {
                e.Handled = false;
                return;
            }
            transitView.OnEscKey();
            e.Handled = true;
        }

#endregion

    }

}
