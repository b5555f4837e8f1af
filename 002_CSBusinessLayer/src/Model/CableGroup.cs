/*
 * Presents one or more cables sharing a mark, a diameter and a sealing-module template as a single
 * unit, keeping the group's Cables collection and the owning Transit in step. Group values are
 * read from the first cable. Setters push changes to the cables through Transit, then raise the
 * dependent notifications and Transit.NotifyChangedUnplacedModulesWithCables. An index can belong
 * only to a group of exactly one cable, so changing Count clears indexes, and a set index disables
 * count editing. Transit must be assigned before most members are used.
 */
using System;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Localization;
using System.Collections.ObjectModel;
using System.Linq;

namespace CS.BusinessLayer.Model
{
    public class CableGroup : NotifyPropertyChanged, IEquatable<CableGroup>
    {
        #region Constructors
        /// <summary>
        /// The first cable is only added to Cables; it is not passed to Transit.AddCable as later
        /// cables are.
        /// </summary>
        public CableGroup(Cable cable)
        {
            Cables = new ObservableCollection<Cable>();            
            Cables.Add(cable);
        }
        #endregion
        #region Props
        public Transit Transit
        {
            private get;
            set;
        }

        public Language Language
        {
            private get;
            set;
        }

        public string Index
        {
            get
            {
                // Indexes belong to single cables, so a group of several cables, or of none, always
                // reports an empty index.
                if (Count != 1)
                    return string.Empty;

                return Cables[0].CableIndex;
            }
            set
            {
                if (Count != 1)
                    return;

                // Clearing an index swaps in an unindexed copy through Transit.ExchangeCable
                // instead of editing the cable in place, so the indexed cable object itself keeps
                // its index.
                if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(Cables[0].CableIndex)) // отменяем назначение индекса                    
                {
                    Cable copyCable = new Cable(Cables[0]);
                    copyCable.CableIndex = string.Empty;

                    Transit.ExchangeCable(Cables[0], copyCable);
                    Cables[0] = copyCable;
                }
                else
                {
                    // Any other value, including a blank one when no index was set, is written
                    // straight onto the cable.
                    Cables[0].CableIndex = value;                
                }

                notifyCableGroupChanged();
            }
        }

        public bool IsCorrectIndex(string index)
        {
            // A non-empty index needs a single-cable group and no cable in the project, apart from
            // this group's own, that already carries it.
            if (string.IsNullOrEmpty(index))
                return true;

            if (Count != 1)
                return false;

            return Transit.Project.FindCableByIndex(index, Cables[0]) == null;
        }

        public bool IsIndexApplicable
        {
            get
            {
                return Count == 1;
            }
        }

        public bool HasNotSealedOrPacked
        {
            get
            {
                return Cables.FirstOrDefault(x => !Transit.IsCableSealedAndPacked(x)) != null;
            }
        }

        private void resetIndexes()
        {
            foreach (Cable cable in Cables)
                cable.CableIndex = string.Empty;
        }

        /// <summary>
        /// Replaces the only cable with a given indexed cable. Returns false and changes nothing
        /// for groups of any other size, for a blank index, for a cable equal to the current one,
        /// or for an index already found in this transit.
        /// </summary>
        public bool SetIndexedCable(Cable cable)
        {
            if (Count != 1)
                return false;

            if (string.IsNullOrWhiteSpace(cable.CableIndex))
                return false;

            if (Cables[0].Equals(cable))
                return false;

            if (Transit.FindCableByIndex(cable.CableIndex, null) != null)
                return false;

            removeLastCable();
            addCable(cable);

            // The template reported through the out parameter for the new cable's diameter is then
            // applied to the group.
            ModuleTemplate unused = null;
            Transit.Project.Templates.GetApplicableModulesTemplates(cable.Diameter, out unused);
            Transit.SetCablesModuleTemplate(Cables, unused);
            
            notifyCableGroupChanged();
            notifyCablesDiameterChanged();

            return true;
        }

        public int Count
        {
            get
            {
                return Cables.Count;
            }
            set
            {
                if (Cables.Count == value)
                    return;


                // New cables copy the mark and diameter from the first cable; growing from zero
                // gives them a null mark and a diameter of 0.0.
                while (Cables.Count < value)
                {
                    var cable = new Cable { MarkCable = Mark, Diameter = Diameter };
                    addCable(cable);
                }
                while (Cables.Count > value)
                {                    
                    removeLastCable();
                }
                // All indexes are cleared after any change of size. For example, growing a group
                // of one cable indexed "A" to two leaves both cables without an index.
                resetIndexes();

                notifyCableGroupChanged();
            }
        }

        public bool IsCountApplicable
        {
            get
            {
                return string.IsNullOrWhiteSpace(Index);
            }
        }


        private void addCable(Cable cable)
        {            
            Cables.Add(cable);
            Transit.AddCable(cable, Template,true);
        }

        private void removeLastCable()
        {
            // Removes the last cable from both the collection and the transit; an empty group is
            // left as it is.
            if (Cables.Count == 0)
                return;

            Cable cable = Cables[Cables.Count - 1];

            Cables.RemoveAt(Cables.Count - 1);

            Transit.RemoveCable(cable,true);
        }

        public MarkCable Mark
        {
            get
            {
                if (Cables.Count == 0)
                    return null;
                return Cables[0].MarkCable;
            }
            set
            {
                // Marks with an Id of 0 or less are stored as null on every cable, so each cable
                // falls back to its own diameter.
                foreach (Cable cable in Cables)
                    cable.MarkCable = value.Id > 0 ? value : null; // если пустая, то записываем null

                notifyCablesDiameterChanged();
            }
        }

        public decimal Diameter
        {
            get
            {
                if (Cables.Count == 0)
                    return 0.0m;

                return Cables[0].Diameter;
            }
            set
            {
                // A value equal to the current diameter is ignored. Otherwise the template
                // reported for the new diameter is handed to Transit.SetCablesDiameter along with
                // it.
                if (value == Diameter)
                    return;

                ModuleTemplate unused = null;
                Transit.Project.Templates.GetApplicableModulesTemplates(value, out unused);
                Transit.SetCablesDiameter(Cables, value, unused);

                notifyCablesDiameterChanged();
            }
        }

        public bool IsDiameterApplicable
        {
            get
            {
                // An empty group counts as applicable; otherwise the first cable decides.
                return Cables.Count == 0 || Cables[0].IsDiameterApplicable;
            }
        }

        public ObservableCollection<ModuleTemplate> ApplicableTemplates
        {
            get
            {
                ModuleTemplate unused = null;
                var applTemplates = Transit.Project.Templates.GetApplicableModulesTemplates(Diameter, out unused);

                if (Template != null && !applTemplates.Contains(Template)) // add the current template, if not found
                {
                    applTemplates.Add(Template);
                    // The list is re-sorted by OperatingRange.Delta only when the current template
                    // was appended. A new collection is built on every read.
                    applTemplates = applTemplates.OrderBy(x => x.OperatingRange.Delta).ToList();
                }

                return new ObservableCollection<ModuleTemplate>(applTemplates);
            }
        }

        public int TemplateIndex
        {
            get
            {
                var index = ApplicableTemplates.IndexOf(Template);
                if (index >= 0)
                    return index;

                // Falls back to the first entry, or to -1 when the list is empty.
                return ApplicableTemplates.Count > 0 ? 0 : -1;
            }
        }

        public ModuleTemplate Template
        {
            get
            {
                if (Cables.Count == 0)
                    return null;

                // The group's template is the template of the module sealing its first cable, or
                // null when no such module exists.
                Module module = Transit.FindSealingModule(Cables[0]);
                if (module == null)
                    return null;

                return module.Template;
            }
            set
            {
                // Null and the current template are ignored, so no notification is raised for
                // them.
                if (value == null || Template == value)
                    return;

                Transit.SetCablesModuleTemplate(Cables, value);

                notifyTemplateChanged();
            }
        }
        #endregion

        #region Fields
        public ObservableCollection<Cable> Cables
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Groups match when their templates match, with both null counting as a match, and their
        /// first cables are equal under Cable.Equals. Other cables are not compared, and two empty
        /// groups with no template are equal.
        /// </summary>
        public bool Equals(CableGroup group)
        {
            if (group == null)            
                return false;

            if (Template == null && group.Template != null ||
                Template != null && group.Template == null)
                return false;

            if (Template != null && group.Template != null && !Template.Equals(group.Template))
                return false;

            return Equals(Cables.FirstOrDefault(), group.Cables.FirstOrDefault());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CableGroup);
        }

        public override int GetHashCode()
        {
            // Hashes only the first cable, in line with Equals; empty groups hash to 0.
            return Cables.FirstOrDefault()?.GetHashCode() ?? 0;
        }


        private void notifyTemplateChanged()
        {
            OnPropertyChanged("HasNotSealedOrPacked");
            Transit.NotifyChangedUnplacedModulesWithCables();
        }

        private void notifyCableGroupChanged()
        {            
            OnPropertyChanged("Index");
            OnPropertyChanged("IsIndexApplicable");
            OnPropertyChanged("IsCountApplicable");
            OnPropertyChanged("HasNotSealedOrPacked");
            Transit.NotifyChangedUnplacedModulesWithCables();            
        }

        private void notifyCablesDiameterChanged()
        {           
            OnPropertyChanged("Diameter");
            OnPropertyChanged("IsDiameterApplicable");
            OnPropertyChanged("ApplicableTemplates");
            OnPropertyChanged("HasNotSealedOrPacked");
            Transit.NotifyChangedUnplacedModulesWithCables();
        }

    }
}
