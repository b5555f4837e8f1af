/*
 * Declares the six routed UI commands of the specification preview: PDF, XPS, XLSX and DXF export,
 * printing and drawing settings. Each command gets its label text from the application resources
 * and uses Commands as its owner type.
 */
using CableSystem.Entity;
using CS.UILayer;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Input;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace CableSystem.Reporting
{
    class Commands
    {
        /// <summary>
        /// The labels are read once, when the static fields are first initialized, so a later
        /// change of UI culture does not relabel these commands.
        /// </summary>
        public static readonly ICommand ExportPdfCommand = new RoutedUICommand(Properties.Resources.SPEC_PREVIEW_CMD_PDF_EXPORT, "ExportPdfCommand", typeof(Commands));
        public static readonly ICommand ExportXpsCommand = new RoutedUICommand(Properties.Resources.SPEC_PREVIEW_CMD_XPS_EXPORT, "ExportXpsCommand", typeof(Commands));
        public static readonly ICommand ExportXlsxCommand = new RoutedUICommand(Properties.Resources.SPEC_PREVIEW_CMD_XLSX_EXPORT, "ExportXlsxCommand", typeof(Commands));
        public static readonly ICommand ExportDxfCommand = new RoutedUICommand(Properties.Resources.SPEC_PREVIEW_CMD_DXF_EXPORT, "ExportDxfCommand", typeof(Commands));
        public static readonly ICommand PrintCommand = new RoutedUICommand(Properties.Resources.SPEC_PREVIEW_CMD_PRINT, "PrintCommand", typeof(Commands));
        public static readonly ICommand DrawingSettingsCommand = new RoutedUICommand(Properties.Resources.SPEC_PREVIEW_CMD_DRAWING_SETTINGS, "DrawingSettingsCommand", typeof(Commands));
    }
}
