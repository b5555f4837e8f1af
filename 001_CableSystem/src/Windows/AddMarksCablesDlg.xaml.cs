/*
 * Lets the user create or edit a cable mark and save it through DBMarkCableSerializer. The
 * constructor wraps the given mark, or a fresh MarkCable, in the nested WindowContext and makes it
 * the DataContext. The context's SaveEntity command first tries Update. On success it adds new
 * marks to the caller's list and closes the dialog with true. If Update fails, the user may
 * confirm a Merge instead. Database exceptions are reported with a uniqueness message when they
 * refer to the mark name, and the dialog then closes with false.
 */
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using CS.UILayer;
using CS.UILayer.DbSync;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using NLog;
using System.Resources;
using Res = CableSystem.Properties.Resources;
using System.Data.Common;

namespace CableSystem.Windows
{
    public partial class AddMarksCablesDlg : CenteringWnd
    {
        public AddMarksCablesDlg(IList<MarkCable> cablesMarks, MarkCable markCable = null)
        {
            InitializeComponent();
            // A null markCable becomes a new MarkCable, so the context always has an entity to
            // edit. The caller's list is kept so that save and delete can change it in place.
            DataContext = new WindowContext(cablesMarks, markCable ?? new MarkCable(), this, App.Language);
        }

        private WindowContext dataCtx => (WindowContext)DataContext;

        private void onClosed(object sender, EventArgs e) => dataCtx.OnCloseWindow();

        private class WindowContext : DbSyncCtx
        {
            private IList<MarkCable> _entitiesList;

            internal WindowContext(IList<MarkCable> entitiesList, MarkCable entity, AddMarksCablesDlg owner, Language language) : 
                base(entity, owner, language)
            {
                _entitiesList = entitiesList;
                SaveEntity = new RelayCommand<object>(onSaveEntity);
            }

            public ICommand SaveEntity { get; set; }

            private void onSaveEntity(object args)
            {
                try
                {
                    DBMarkCableSerializer serializer = new DBMarkCableSerializer(App.DbEngine);
                    // A false result from Update does not close the dialog; control falls through
                    // to the merge question below.
                    if (serializer.Update(Entity))
                    {
                        // Only new marks are added, so editing a mark that is already in the list
                        // does not add it a second time.
                        if (IsNewEntity)
                            _entitiesList.Add((MarkCable)Entity);

                        owner.DialogResult = true;

                        return;
                    }
                    // Answering No leaves the dialog open with nothing merged.
                    if (MessageBox.Show(Res.ERROR_UPDATE_ENTITY, Res.APP_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                        MessageBoxResult.No)
                        return;

                    bool res = serializer.Merge(Entity);

                    // Only a failed merge re-centres the window. In both cases the result is
                    // reported and DialogResult stays unset, so the dialog remains open.
                    if (!res)
                        owner.CenterToOwner();
                    MessageBox.Show(res ? Res.SUCCESS_MERGE_ENTITY : Res.ERROR_MERGE_ENTITY, 
                        Res.APP_TITLE, MessageBoxButton.OK, res ? MessageBoxImage.Information : MessageBoxImage.Error);
                }
                catch(DbException ex)
                {
                    MarkCable entity = Entity as MarkCable;
                    // The name check is case-sensitive for "MarksCables.Name" but ignores case for
                    // "markname". Any other database error gets the generic message.
                    MessageBox.Show(ex.Message.Contains("MarksCables.Name") || ex.Message.ToLower().Contains("markname") ? 
                        String.Format(Res.ERROR_MARK_NAME_UNIQUE_TEMPLATE, entity.Name, entity.Veins) : Res.ERROR_UNKNOWN_DB_PROBLEM, 
                        Res.APP_TITLE,
                        MessageBoxButton.OK, MessageBoxImage.Stop);
                    owner.DialogResult = false;
                }
            }

            /// <summary>
            /// Beyond the base rules, saving also needs a Name and a Veins value that are not
            /// blank; whitespace alone counts as blank.
            /// </summary>
            public override bool IsValidForUpdate => base.IsValidForUpdate && 
                !String.IsNullOrWhiteSpace(((MarkCable)Entity).Name) && 
                !String.IsNullOrWhiteSpace(((MarkCable)Entity).Veins);

            /// <summary>
            /// The window is 260 by 480 when the entity is in conflicted state, and 220 by 250
            /// otherwise.
            /// </summary>
            public override double Height => Entity.IsConflictedState ? 260 : 220;
            public override double Width => Entity.IsConflictedState ? 480 : 250;

            protected override void onDeleteEntity()
            {
                // Removing the mark from the caller's list keeps that list in step with the
                // deletion.
                _entitiesList.Remove((MarkCable)Entity);
            }
        }
    }
}
