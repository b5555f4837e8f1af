using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using Res = CableSystem.Properties.Resources;

namespace CS.UILayer
{
    /// <summary>
    /// What the main window shows: the open project, its selected transit with that transit's
    /// drawing, and the catalogue loaded at start-up.
    /// </summary>
    public class MainContext : NotifyPropertyChanged
    {
        public static MainContext Instance { get; } = new MainContext();

        Project _project;
        Transit _selectedTransit;

        public Templates Templates { get; set; }
        public List<Material> Materials { get; set; }

        public Project Project
        {
            get { return _project; }
            set
            {
                if (_project != null)
                    _project.PropertyChanged -= onProjectChanged;
                _project = value;
                if (_project != null)
                    _project.PropertyChanged += onProjectChanged;
                ProjectDrawingCtx = _project == null ? null : new ProjectDrawingCtx(_project);
                SelectedTransit = null;
                OnPropertyChanged("Project");
                OnPropertyChanged("Projects");
                OnPropertyChanged("ProjectDrawingCtx");
                OnPropertyChanged("AppTitle");
            }
        }

        /// <summary>
        /// The roots of StructureView's tree: the open project.
        /// </summary>
        public IList<Project> Projects
        {
            get { return _project == null ? new Project[0] : new[] { _project }; }
        }

        public ProjectDrawingCtx ProjectDrawingCtx { get; private set; }

        public Transit SelectedTransit
        {
            get { return _selectedTransit; }
            set
            {
                _selectedTransit = value;
                SelectedTransitCtx = value == null ? null : new TransitDrawingCtx(value);
                OnPropertyChanged("SelectedTransit");
                OnPropertyChanged("SelectedTransitCtx");
            }
        }

        /// <summary>
        /// The drawing of the selected transit, the context of the transit views.
        /// </summary>
        public TransitDrawingCtx SelectedTransitCtx { get; private set; }

        public string AppTitle
        {
            get { return _project == null ? Res.APP_TITLE : string.Format(Res.APP_TITLE_FORMAT, _project.Name, Res.APP_TITLE); }
        }

        void onProjectChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
                OnPropertyChanged("AppTitle");
        }

        /// <summary>
        /// The catalogue's materials for the products of productType (flags of ProductType).
        /// </summary>
        public List<Material> GetFrameMaterials(int productType)
        {
            return Materials.Where(x => (x.ProductTypes & productType) != 0).ToList();
        }

        /// <summary>
        /// After confirmation marks the transit deleted; saving the project deletes its row. A
        /// transit never saved has no row and leaves the project at once.
        /// </summary>
        public void DeleteTransit(Transit transit)
        {
            if (MessageBox.Show(string.Format(Res.DELETE_TRANSIT_WARNING, transit.Name), Res.APP_TITLE,
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            if (transit == SelectedTransit)
                SelectedTransit = null;
            _project.DeleteTransit(transit);
            if (!transit.IsPersisted)
                _project.RemoveDeletedTransits(transit);
        }
    }
}
