using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using CableSystem.Windows;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.DataLayer;
using CS.DataLayer.Oracle;
using CS.DataLayer.PgSql;
using CS.UILayer;
using Res = CableSystem.Properties.Resources;

namespace CableSystem
{
    /// <summary>
    /// Connects to the database server, creates or checks the database, loads the catalogue and
    /// opens the main window on a new project. Holds the connection and the program's language.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Key under HKEY_CURRENT_USER where DbConnectionSettings saves the connection.
        /// </summary>
        public const string REG_KEY_NAME = @"Software\CableSystem";

        public static DbServerConnDetails ServerConnDetails { get; private set; }
        public static DbEngine DbEngine { get; private set; }
        public static IList<Language> Languages { get; private set; }
        public static Language Language { get; private set; }
        public static event EventHandler LanguageChanged;

        void onStartup(object sender, StartupEventArgs e)
        {
            ServerConnDetails = readConnDetails();
            string errMessage = string.Empty;
            // DbConnectionSettings edits ServerConnDetails, so each pass makes the engine anew.
            while (!(DbEngine = createEngine()).CheckConnection(ref errMessage, true))
            {
                MessageBox.Show(string.Format(Res.DB_CONNECTION_FAILURE, errMessage), Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                if (new DbConnectionSettings().ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
            }

            if (DbEngine.IsDatabaseEmpty())
            {
                DbEngine.CreateDatabase();
                MessageBox.Show(string.Format(Res.DB_CREATION_STATUS_FORMAT, ServerConnDetails.Database), Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                int version = DbEngine.GetDatabaseVersion();
                if (version < DbEngine.DATABASE_VERSION)
                {
                    MessageBox.Show(string.Format(Res.DB_VERSION_UPDATE_REQUIRED_FORMAT, ServerConnDetails.Database, version, DbEngine.DATABASE_VERSION),
                                    Res.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Stop);
                    Shutdown();
                    return;
                }
            }

            var ctx = MainContext.Instance;
            ctx.Templates = new DBTemplatesSerializer(DbEngine).GetTemplates();
            ctx.Materials = new DBMaterialSerializer(DbEngine).GetMaterials();
            InitLanguages();
            SetLanguage(Language.CultureInfo, true);

            ctx.Project = new Project() { Templates = ctx.Templates };
            new DBProjectSerializer(DbEngine).InitTranslations(ctx.Project);
            // The main window asks for the new project's settings once it is shown.
            MainWindow = new Windows.MainWindow();
            MainWindow.Show();
        }

        static DbServerConnDetails readConnDetails()
        {
            var details = new DbServerConnDetails();
            using (var key = Registry.CurrentUser.OpenSubKey(REG_KEY_NAME))
            {
                if (key != null)
                {
                    details.Host = (string)key.GetValue("DBHost", details.Host);
                    details.Port = Convert.ToInt32(key.GetValue("DBPort", details.Port));
                    details.UserName = (string)key.GetValue("DBUsername", details.UserName);
                    details.Password = (string)key.GetValue("DBPassword", details.Password);
                    details.Database = (string)key.GetValue("DBName", details.Database);
                    details.ServerType = (DB_SERVER_TYPE)Convert.ToInt32(key.GetValue("DBServerType", details.ServerType));
                }
            }
            return details;
        }

        static DbEngine createEngine()
        {
            return ServerConnDetails.ServerType == DB_SERVER_TYPE.Oracle
                ? OracleDbEngine.CreateInstance(ServerConnDetails)
                : PgSqlDbEngine.CreateInstance(ServerConnDetails);
        }

        /// <summary>
        /// Reads the database's languages; the current one is the one of the UI culture, else the
        /// first.
        /// </summary>
        public static void InitLanguages()
        {
            Languages = new DBLanguageSerializer(DbEngine).GetLanguages();
            var culture = CultureInfo.CurrentUICulture;
            Language = Languages.FirstOrDefault(x => x.CultureInfo.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName)
                       ?? Languages.FirstOrDefault();
        }

        /// <summary>
        /// Switches the program's texts to the culture's language. Outside start-up, choosing the
        /// current language changes nothing.
        /// </summary>
        public static void SetLanguage(CultureInfo culture, bool isStartUp)
        {
            var language = Languages.FirstOrDefault(x => x.CultureInfo.Equals(culture));
            if (language == null || !isStartUp && language.Equals(Language))
                return;
            CultureInfo.CurrentUICulture = culture;
            // Background work (journal import and export) names things in the same language.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Res.Culture = culture;
            Language = language;
            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
