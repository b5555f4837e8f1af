/*
 * Shows the application's database connection details for editing. A connection can be tested on
 * demand, and OK saves the settings to the current user's registry only after a successful test.
 * Both paths use checkConnectionShowStatus, which builds a DbEngine for the chosen server type and
 * reports the outcome.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Res = CableSystem.Properties.Resources;
using CS.DataLayer;
using CS.DataLayer.PgSql;
using CS.DataLayer.Oracle;

namespace CableSystem.Windows
{
    public partial class DbConnectionSettings : Window
    {
        public DbConnectionSettings()
        {
            InitializeComponent();
            DataContext = App.ServerConnDetails;
        }

        private DbServerConnDetails DataCtx => (DbServerConnDetails)DataContext;

        private void onTestConnectionClick(object sender, RoutedEventArgs e)
        {
            checkConnectionShowStatus(false);
        }

        /// <summary>
        /// With showOnlyFailure true (the OK path), a success is silent and only failures show a
        /// message. The Test button passes false and always sees the status.
        /// </summary>
        private bool checkConnectionShowStatus(bool showOnlyFailure)
        {
            StringBuilder message = new StringBuilder();
            string errText;
            bool success = checkConnection(out errText);
            message.AppendFormat(Res.DB_CONNECTION_STATUS_FORMAT, success ? Res.SUCCESS : Res.FAILURE);
            // On failure the engine's error text is appended on its own line below the status
            // line.
            if (!success)
                message.AppendFormat("\r\n{0}", errText);
            if(!showOnlyFailure || !success)
                MessageBox.Show(message.ToString(), Res.APP_TITLE, MessageBoxButton.OK, success ? MessageBoxImage.Information : MessageBoxImage.Error);
            return success;
        }

        private bool checkConnection(out string errMessage)
        {
            errMessage = String.Empty;
            DbEngine engine;
            // Every server type other than PostgreSQL is handled by the Oracle engine.
            if (DataCtx.ServerType != DB_SERVER_TYPE.PostgreSQL)
                engine = OracleDbEngine.CreateInstance(DataCtx);
            else
                engine = PgSqlDbEngine.CreateInstance(DataCtx);
            return engine.CheckConnection(ref errMessage, false);
        }

        private void onOKClick(object sender, RoutedEventArgs e)
        {
            // A failed test keeps the dialog open and writes nothing to the registry.
            if (!checkConnectionShowStatus(true))
                return;

            // CreateSubKey opens the key under HKEY_CURRENT_USER, or creates it if it is absent.
            // The server type is stored as its integer value.
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(App.REG_KEY_NAME);
            regKey.SetValue("DBHost", DataCtx.Host);
            regKey.SetValue("DBPort", DataCtx.Port);
            regKey.SetValue("DBUsername", DataCtx.UserName);
            regKey.SetValue("DBPassword", DataCtx.Password);
            regKey.SetValue("DBName", DataCtx.Database);
            regKey.SetValue("DBServerType", (int)DataCtx.ServerType);
            regKey.Close();
            DialogResult = true;
        }

        private void onCloseClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
