/*
 * Fills the about window's version line by formatting the running assembly's version into a
 * resource string, after InitializeComponent has created the text block.
 */
using System.Reflection;
using System.Windows;
using Res = CableSystem.Properties.Resources;

namespace CableSystem.Windows
{
    /// <summary>
    /// The program's name and version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            versionText.Text = string.Format(Res.APP_UVERSION_FORMAT, Assembly.GetExecutingAssembly().GetName().Version);
        }
    }
}
