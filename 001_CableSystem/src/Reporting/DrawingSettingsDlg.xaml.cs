/*
 * A WPF dialog that edits the project's per-language strings by binding its own properties. The
 * constructor stores the project and language, builds the XAML, and then makes the window its own
 * DataContext. From that point bindings call the getters, which read from the project, and the
 * setters write edited text straight into the project. Closing through the button only sets
 * DialogResult to true. Nothing is buffered, so edits stay in the project whether or not the
 * caller checks that result.
 */
using System.Data;
using System.Windows;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;

////////////////////////////////////////////////////////////////////////////////////////////////onePosition
namespace CableSystem.Reporting {
	public partial class DrawingSettingsDlg : Window {
		////////////////////////////////////////////////////////////////////////////////////////////////onePosition/constructors
		public DrawingSettingsDlg(Project project, Language language) {
			// Both fields must be assigned before DataContext is set, because binding resolution
			// calls the getters, and each getter dereferences _project and passes _language.
			_language = language;
			_project = project;
			InitializeComponent();
			// Setting the DataContext last means every XAML binding path resolves against the
			// properties below, with the fields already in place.
			DataContext = this;
		}

		////////////////////////////////////////////////////////////////////////////////////////////////onePosition/events
		private void onCloseClick(object sender, RoutedEventArgs e) {
			// For a window shown with ShowDialog, assigning DialogResult closes it and makes
			// ShowDialog return true. The setters have already written each edit into the project,
			// so this handler commits nothing itself and undoes nothing.
			DialogResult = true;
		}
		////////////////////////////////////////////////////////////////////////////////////////////////onePosition/properties
		public string CHNG_LBL {
			get {
				// Every property in this class passes 0 as the third argument, so this dialog only
				// reads and writes entries at that index for each string type.
				return _project.GetString(_language, StringType.CHNG_LBL, 0);
			}
			set {
				// A write to the project happens here, at the moment the binding pushes a value.
				// That moment depends on the binding's update trigger in the XAML, not on this
				// class.
				_project.SetString(_language, StringType.CHNG_LBL, 0, value);
			}
		}
		public string LIST_LBL1 {
			get {
				return _project.GetString(_language, StringType.LIST_LBL1, 0);
			}
			set {
				_project.SetString(_language, StringType.LIST_LBL1, 0, value);
			}
		}
		public string DOC_NO {
			get {
				return _project.GetString(_language, StringType.DOC_NO, 0);
			}
			set {
				_project.SetString(_language, StringType.DOC_NO, 0, value);
			}
		}
		public string SIGN_LBL {
			get {
				return _project.GetString(_language, StringType.SIGN_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.SIGN_LBL, 0, value);
			}
		}
		public string DATE_LBL {
			get {
				return _project.GetString(_language, StringType.DATE_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.DATE_LBL, 0, value);
			}
		}
		public string DEV_LBL {
			get {
				return _project.GetString(_language, StringType.DEV_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.DEV_LBL, 0, value);
			}
		}
		public string DEV {
			get {
				return _project.GetString(_language, StringType.DEV, 0);
			}
			set {
				_project.SetString(_language, StringType.DEV, 0, value);
			}
		}
		public string CHECK_LBL {
			get {
				return _project.GetString(_language, StringType.CHECK_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.CHECK_LBL, 0, value);
			}
		}
		public string CHECK {
			get {
				return _project.GetString(_language, StringType.CHECK, 0);
			}
			set {
				_project.SetString(_language, StringType.CHECK, 0, value);
			}
		}
		public string TCTL_LBL {
			get {
				return _project.GetString(_language, StringType.TCTL_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.TCTL_LBL, 0, value);
			}
		}
		public string TCTL {
			get {
				return _project.GetString(_language, StringType.TCTL, 0);
			}
			set {
				_project.SetString(_language, StringType.TCTL, 0, value);
			}
		}
		public string NCTL_LBL {
			get {
				return _project.GetString(_language, StringType.NCTL_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.NCTL_LBL, 0, value);
			}
		}
		public string NCTL {
			get {
				return _project.GetString(_language, StringType.NCTL, 0);
			}
			set {
				_project.SetString(_language, StringType.NCTL, 0, value);
			}
		}
		public string APPRV_LBL {
			get {
				return _project.GetString(_language, StringType.APPRV_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.APPRV_LBL, 0, value);
			}
		}
		public string APPRV {
			get {
				return _project.GetString(_language, StringType.APPRV, 0);
			}
			set {
				_project.SetString(_language, StringType.APPRV, 0, value);
			}
		}
		public string IND_NO_SIGN_LBL {
			get {
				return _project.GetString(_language, StringType.IND_NO_SIGN_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.IND_NO_SIGN_LBL, 0, value);
			}
		}
		public string SIGN_AND_DATE1_LBL {
			get {
				return _project.GetString(_language, StringType.SIGN_AND_DATE1_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.SIGN_AND_DATE1_LBL, 0, value);
			}
		}
		public string INVENTORY_NO_LBL {
			get {
				return _project.GetString(_language, StringType.INVENTORY_NO_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.INVENTORY_NO_LBL, 0, value);
			}
		}
		public string INVENTORY_NO_DUP_LBL {
			get {
				return _project.GetString(_language, StringType.INVENTORY_NO_DUP_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.INVENTORY_NO_DUP_LBL, 0, value);
			}
		}
		public string SIGN_AND_DATE2_LBL {
			get {
				return _project.GetString(_language, StringType.SIGN_AND_DATE2_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.SIGN_AND_DATE2_LBL, 0, value);
			}
		}
		public string IND_NO_SIGN {
			get {
				return _project.GetString(_language, StringType.IND_NO_SIGN, 0);
			}
			set {
				_project.SetString(_language, StringType.IND_NO_SIGN, 0, value);
			}
		}
		public string SIGN_AND_DATE1 {
			get {
				return _project.GetString(_language, StringType.SIGN_AND_DATE1, 0);
			}
			set {
				_project.SetString(_language, StringType.SIGN_AND_DATE1, 0, value);
			}
		}
		public string INVENTORY_NO {
			get {
				return _project.GetString(_language, StringType.INVENTORY_NO, 0);
			}
			set {
				_project.SetString(_language, StringType.INVENTORY_NO, 0, value);
			}
		}
		public string INVENTORY_NO_DUP {
			get {
				return _project.GetString(_language, StringType.INVENTORY_NO_DUP, 0);
			}
			set {
				_project.SetString(_language, StringType.INVENTORY_NO_DUP, 0, value);
			}
		}
		public string SIGN_AND_DATE2 {
			get {
				return _project.GetString(_language, StringType.SIGN_AND_DATE2, 0);
			}
			set {
				_project.SetString(_language, StringType.SIGN_AND_DATE2, 0, value);
			}
		}
		public string LITERA_LBL {
			get {
				return _project.GetString(_language, StringType.LITERA_LBL, 0);
			}
			set {
				_project.SetString(_language, StringType.LITERA_LBL, 0, value);
			}
		}
		/// <summary>
		/// WEIGHT_LBL, SCALE_LBL, LIST_LBL2 and LISTS_LBL have only getters. A binding can display
		/// them, but a two-way binding to any of them would have no setter to call.
		/// </summary>
		public string WEIGHT_LBL {
			get {
				return _project.GetString(_language, StringType.WEIGHT_LBL, 0);
			}
		}
		public string SCALE_LBL {
			get {
				return _project.GetString(_language, StringType.SCALE_LBL, 0);
			}
		}
		/// <summary>
		/// LITERA_1 to LITERA_3 are three separate StringType keys, each read and written at index
		/// 0, rather than three indexes of one key.
		/// </summary>
		public string LITERA_1 {
			get {
				return _project.GetString(_language, StringType.LITERA_1, 0);
			}
			set {
				_project.SetString(_language, StringType.LITERA_1, 0, value);
			}
		}
		public string LITERA_2 {
			get {
				return _project.GetString(_language, StringType.LITERA_2, 0);
			}
			set {
				_project.SetString(_language, StringType.LITERA_2, 0, value);
			}
		}
		public string LITERA_3 {
			get {
				return _project.GetString(_language, StringType.LITERA_3, 0);
			}
			set {
				_project.SetString(_language, StringType.LITERA_3, 0, value);
			}
		}
		/// <summary>
		/// LIST_LBL2 reads its own key, separate from the editable LIST_LBL1. Changing LIST_LBL1
		/// here does not change the value this getter returns.
		/// </summary>
		public string LIST_LBL2 {
			get {
				return _project.GetString(_language, StringType.LIST_LBL2, 0);
			}
		}
		public string LISTS_LBL {
			get {
				return _project.GetString(_language, StringType.LISTS_LBL, 0);
			}
		}
		////////////////////////////////////////////////////////////////////////////////////////////////onePosition/fields
		private Language _language;
		/// <summary>
		/// The project is the single store behind every property. The same instance passed to the
		/// constructor receives all edits, keyed by _language, so the caller sees changes through
		/// it after the dialog closes.
		/// </summary>
		private Project _project;
	}
}
