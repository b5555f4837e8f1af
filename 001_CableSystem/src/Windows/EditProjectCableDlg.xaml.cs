using System;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.UILayer;
using CS.UILayer.DbSync;

namespace CableSystem.Windows
{
    /// <summary>
    /// Shows a project cable whose saving met a changed or deleted database row, and resolves the
    /// conflict through DbSyncCtx.
    /// </summary>
    public partial class EditProjectCableDlg : CenteringWnd
    {
        public EditProjectCableDlg(Project project, Cable cable)
        {
            InitializeComponent();
            DataContext = new WindowContext(project, cable, this, App.Language);
        }

        private void onClosed(object sender, EventArgs e) => ((WindowContext)DataContext).OnCloseWindow();

        private class WindowContext : DbSyncCtx
        {
            private readonly Project _project;

            internal WindowContext(Project project, Cable cable, EditProjectCableDlg owner, Language language) :
                base(cable, owner, language)
            {
                _project = project;
            }

            public override double Height => Entity.IsConflictedState ? 230 : 190;
            public override double Width => Entity.IsConflictedState ? 520 : 300;

            /// <summary>
            /// The row is gone from the database: the cable drops its stored id and is deleted
            /// from the project and its transits.
            /// </summary>
            protected override void onDeleteEntity()
            {
                Entity.ResolveConflict(false);
                _project.DeleteCable((Cable)Entity);
            }
        }
    }
}
