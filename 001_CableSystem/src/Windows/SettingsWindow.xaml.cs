/*
 * A settings window that edits the open project's name, contact details, seal-module and
 * clamping-device flags and space reserve on copies held in a DbSync-based context. The values are
 * written back to the project only when Apply runs. The context can also replace the edited values
 * with the database's version of the project. A space reserve of 0.1 or less shows as an empty
 * field, and an empty field is saved as 0.1. The reserve box accepts only digits, whether typed or
 * pasted.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using CS.BusinessLayer.Model;
using CS.UILayer;
using CS.UILayer.DbSync;
using CS.BusinessLayer;
using System.Text.RegularExpressions;
using System.Windows;
using CableSystem.Properties;
using CS.BusinessLayer.Localization;

namespace CableSystem.Windows
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : CenteringWnd
    {
        /// <summary>
        /// Holds the edited values apart from the project until ApplyExecuted copies them back.
        /// </summary>
        private class WindowContext : DbSyncCtx
        {
            private string _name;
            private ContactDetails _contactDetails;
            private bool _useSealModules;
            private bool _useClampingDevice;
            private decimal? _spaceReserve;

            internal WindowContext(DatabaseEntity project, CenteringWnd owner, Language language)
                                    : base(project, owner, language)
            {
                
            }

            public string Name
            {
                get { return _name; }
                set { SetField(ref _name, value, "Name");}
            }

            public ContactDetails ContactDetails 
            {
                get { return _contactDetails; }
                set { SetField(ref _contactDetails, value, "ContactDetails"); }
            }

            public bool UseSealModules
            {
                get { return _useSealModules; }
                set { SetField(ref _useSealModules, value, "UseSealModules"); }
            }

            public bool UseClampingDevice
            {
                get { return _useClampingDevice; }
                set { SetField(ref _useClampingDevice, value, "UseClampingDevice"); }
            }

            public decimal? SpaceReserve
            {
                get { return _spaceReserve; }
                set { SetField(ref _spaceReserve, value, "SpaceReserve"); }
            }

            public ICommand ApplyCommand { get; set; }
            public ICommand CancelCommand { get; set; }

            /// <summary>
            /// Size depends on whether the entity is in conflict: 480x360 normally, and 960x400
            /// when conflicted.
            /// </summary>
            public override double Height
            {
                get { return Entity.IsConflictedState ? 400 : 360; }
            }

            public override double Width
            {
                get { return Entity.IsConflictedState ? 960 : 480; }
            }

            protected override void OnSetDbVersion(object args)
            {
                // Without a DB copy the base class handles the request; a DB copy that is not a
                // Project is ignored.
                if (Entity.DbCopy == null)
                {
                    base.OnSetDbVersion(args);
                    return;
                }

                var dbProject = Entity.DbCopy as Project;
                if (dbProject == null)
                {
                    return;
                }

                Name = dbProject.Name;
                // A new ContactDetails is built so the edited values never share an object with
                // the DB copy.
                ContactDetails = new ContactDetails()
                {
                    CompanyName = dbProject.ContactDetails.CompanyName,
                    ObjectName = dbProject.ContactDetails.ObjectName,
                    PersonName = dbProject.ContactDetails.PersonName,
                    PhoneNumber = dbProject.ContactDetails.PhoneNumber
                };
                UseSealModules = dbProject.UseSealModules;
                UseClampingDevice = dbProject.UseClampingDevice;
                SpaceReserve = dbProject.SpaceReserve > 0.1M ? dbProject.SpaceReserve : (decimal?)null;

                // After the DB values are loaded, the entity is synced to the DB version and the
                // window is re-centered, since Height and Width depend on the conflict state.
                Entity.SyncVersionWithDB();
                owner.CenterToOwner();

            }

            /// <summary>
            /// Reacts to deletion of the entity by having the main window create a new project.
            /// </summary>
            protected override void onDeleteEntity()
            {
                var current = Application.Current;
                var wnd = (CableSystem.Windows.MainWindow) current.MainWindow;
                wnd.CreateNewProject();
            }
        }


        public SettingsWindow()
        {
            // Fields are copied from the current project, with the contact details copied into a
            // new object, so edits stay in the context until Apply.
            Project project = MainContext.Instance.Project;
            var ctx = new WindowContext(project, this, App.Language)
            {
                Name = project.Name,
                ContactDetails = new ContactDetails()
                                    {
                                        CompanyName = project.ContactDetails.CompanyName,
                                        ObjectName = project.ContactDetails.ObjectName,
                                        PersonName = project.ContactDetails.PersonName,
                                        PhoneNumber = project.ContactDetails.PhoneNumber
                                    },
                UseSealModules = project.UseSealModules,
                UseClampingDevice = project.UseClampingDevice,
                SpaceReserve = project.SpaceReserve > 0.1M ? project.SpaceReserve : (decimal?) null,
                ApplyCommand = new RelayCommand<object>(ApplyExecuted),
                CancelCommand = new RelayCommand<object>(CancelExecuted),
            };
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads can find the context.
            DataContext = ctx;

            InitializeComponent();
        }

        //http://stackoverflow.com/questions/7731854/how-to-allow-only-numbers-in-wpf-textbox
        private void onPreviewSpaceReserveInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that contains any non-digit is swallowed by marking the event handled.
            e.Handled = !isTextAllowed(e.Text);
        }
        
//http://stackoverflow.com/questions/7731854/how-to-allow-only-numbers-in-wpf-textbox
        private void onSpaceReservePasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that are not strings, or strings that contain any non-digit, are canceled.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!isTextAllowed(text)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        //http://stackoverflow.com/questions/7731854/how-to-allow-only-numbers-in-wpf-textbox
        private static bool isTextAllowed(string text)
        {
            // Matches any run of non-digits, so text passes only if it is made wholly of 0 to 9;
            // the empty string passes, while a decimal point or a minus sign does not.
            Regex regex = new Regex(@"[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void ApplyExecuted(object args)
        {
            Project project = MainContext.Instance.Project;
            var ctx = (WindowContext)DataContext;
            project.Name = ctx.Name;
            // The context's ContactDetails object itself is assigned to the project, not a copy of
            // it.
            project.ContactDetails = ctx.ContactDetails;
            project.UseSealModules = ctx.UseSealModules;
            project.UseClampingDevice = ctx.UseClampingDevice;
            // A blank reserve saves as 0.1; a cleared field stores 0.1, which shows as blank again
            // on reopening because 0.1 is not above 0.1.
            project.SpaceReserve = (ctx.SpaceReserve.HasValue) ? ctx.SpaceReserve.Value : (decimal)0.1;
            DialogResult = true;
        }

        private void CancelExecuted(object args)
        {
            // Cancel closes the window with false without copying the edited values to the
            // project.
            DialogResult = false;
        }
    }
}
