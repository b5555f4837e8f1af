using System.Windows;

namespace CS.UILayer
{
    /// <summary>
    /// A window that can put itself in the middle of its owner, also after its size has changed.
    /// </summary>
    public class CenteringWnd : Window
    {
        public void CenterToOwner()
        {
            if (Owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }
            WindowStartupLocation = WindowStartupLocation.Manual;
            var area = Owner.WindowState == WindowState.Maximized ? SystemParameters.WorkArea
                : new Rect(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight);
            Left = area.Left + (area.Width - (double.IsNaN(Width) ? ActualWidth : Width)) / 2;
            Top = area.Top + (area.Height - (double.IsNaN(Height) ? ActualHeight : Height)) / 2;
        }
    }
}
