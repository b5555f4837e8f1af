/*
 * Dialog context for choosing how to fill a transit: module type, filling type and the module
 * group to seal. The constructor picks sealing or cap modules from the project and loads the
 * groups either for stubs, using the section template width, or from the transit's groups to seal.
 * Filling starts as row filling. The caller reads the choice back through FillingCtx after the
 * dialog returns true.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.UILayer;


namespace CableSystem.Windows
{
	public partial class FillingOptionsDlg
	{
		public class WindowContext : NotifyPropertyChanged
		{
			TypeModule _type = TypeModule.Cap;


			public Transit Transit { get; set; }
			public IList<ModulesSource> ModuleGroupsToSeal { get; set; }
			public ModulesSource SelectedGroup { get; set; }


			public TypeModule ModuleType
			{
				get { return _type; }
				// Setting the same type returns early, so nothing reloads. A new type reloads the
				// stub groups and announces the list, but only in stubs mode.
				set {
					if( _type == value )
						return;

					_type = value;
					if( IsStubsFilling ) {
						this.ModuleGroupsToSeal = Transit.Project.GetModuleGroupdsForStubs( _type, Transit.Template.SectionTemplate.Width, App.Language );
						this.OnPropertyChanged( nameof(ModuleGroupsToSeal) );
					}
				}
			}

			public FillingType FillingType { get; set; }

			public bool IsStubsFilling { get; set; }


		}

		public FillingOptionsDlg( Transit transit, bool isStubsFilling )
		{
			TypeModule moduleType = transit.Project.UseSealModules ? TypeModule.Sealing : TypeModule.Cap;

			// Initializer order matters. Transit is set before ModuleType, and IsStubsFilling is
			// still false while ModuleType is set. The setter therefore skips its reload, and the
			// list comes from the explicit assignment that follows.
			var dataCtx =  new WindowContext
			{
				Transit = transit,
				ModuleType = moduleType,
				ModuleGroupsToSeal = isStubsFilling ? transit.Project.GetModuleGroupdsForStubs( moduleType, transit.Template.SectionTemplate.Width, App.Language ) : transit.GetModuleGroupsToSeal( App.Language ),
				FillingType = FillingType.Row,
				IsStubsFilling = isStubsFilling,
			};

			this.DataContext = dataCtx;

			InitializeComponent();
		}


		public WindowContext FillingCtx { get { return (WindowContext)this.DataContext; } }


		void onStartFillingClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.DialogResult = true;
		}

		void onCancelClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.DialogResult = false;
		}

		void onCheckStubType( object sender, System.Windows.RoutedEventArgs e )
		{
			// cmdModule can still be null if this event fires while the XAML is loading.
			if( this.cmdModule == null )
				return;

			// Switching the stub type resets the module choice to the first entry.
			this.cmdModule.SelectedIndex = 0;
		}
	}
}
