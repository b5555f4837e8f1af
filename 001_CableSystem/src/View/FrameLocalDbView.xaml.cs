/*
 * Lets the user settle a conflict by keeping either the local or the database version of the
 * transit drawing held in the control's DataContext.
 */
using CS.BusinessLayer;
using CS.DataLayer;
using System.Windows;

namespace CableSystem.View
{
    public partial class FrameLocalDbView : System.Windows.Controls.UserControl
    {
        public FrameLocalDbView()
        {
            InitializeComponent();
        }

        void onSetLocalVersion(object sender, RoutedEventArgs e)
        {
            DataCtx.Transit.ResolveConflict(false);
        }

        void onSetDbVersion(object sender, RoutedEventArgs e)
        {
            var transit = DataCtx.Transit;
            if (transit == null)
                return;

            // allow to discard newly created drawings if not uploaded yet
            if (transit.DbCopy == null)
            {
                // With no database copy there is nothing to restore, so the drawing is synced and
                // then removed from its project.
                transit.SyncVersionWithDB();
                if (transit.Project != null)
                    transit.Project.DeleteTransit(DataCtx.Transit);
            }
            // otherwise replace with uploaded copy
            else
            {
                DataCtx.Transit.ResolveConflict(true);
            }
        }

        /// <summary>
        /// Casts DataContext on every access, so a DataContext of another type throws
        /// InvalidCastException.
        /// </summary>
        CS.UILayer.TransitDrawingCtx DataCtx { get { return (CS.UILayer.TransitDrawingCtx)DataContext; } }
    }
}
