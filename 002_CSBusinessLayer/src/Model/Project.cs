/*
 * Models a persisted, localizable project that owns its transits and cables along with profile
 * settings such as the name, module type, clamping device, space reserve and contact details.
 * Setters and add or move methods call SetLocallyUpdatedState to mark the project changed, and
 * raise property notifications such as TransitsView, IndexedCables and IsConflictInIndexedCables
 * so bound views recompute. Deletion takes two steps: DeleteTransit and DeleteCable only mark an
 * item deleted, and RemoveDeletedTransits and RemoveDeletedCables later drop the marked items, as
 * UnPersist does before recursing into the children. The copy constructor rebuilds each transit
 * through copyTransit, so the copies point at the new project. Templates are not serialized and
 * must be assigned before GetModuleGroupdsForStubs reads them.
 */
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.BusinessLayer.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using MoreLinq;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace CS.BusinessLayer.Model
{
    [Serializable]
    [DataContract]
    [Table("Projects")]
    [XmlRoot("Project")]
    public class Project : LocalizableEntity
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sets the name from resources, which IsDefaultName later compares against. Seal modules
        /// start off and the clamping device starts on. The fields are written directly so the new
        /// project is not marked locally updated.
        /// </summary>
        public Project()
        {
            _name = Resources.NEW_PROJECT_NAME;
            _useSealModules = false;
            _useClampingDevice = true;
            _contactDetails = new ContactDetails();

            initDefaultTranslations();
        }

        /// <summary>
        /// Templates is shared by reference, while the name and contact details get new instances.
        /// Because this constructor does not chain to the default one, an empty source name is
        /// ignored by the Name setter and _name stays at its empty initializer. Transits are copied
        /// in order, since copyTransit appends. Cables already in this project's Cables are skipped
        /// by the reference test, and the rest are added with setLocallyModified false so copying
        /// alone does not mark the copy updated.
        /// </summary>
        public Project(Project project) : base(project)
        {
            Templates = project.Templates;

            Name = string.Copy(project.Name);
            UseSealModules = project.UseSealModules;
            UseClampingDevice = project.UseClampingDevice;
            SpaceReserve = project.SpaceReserve;
            ContactDetails = new ContactDetails(project.ContactDetails);
            CreateDate = project.CreateDate;

            project.Transits.ForEach(copyTransit);
            // The cables that no transit holds come along too.
            project.Cables.Where(x => !Cables.Any(c => ReferenceEquals(c, x))).ForEach(x => AddCable(x, false));

            initDefaultTranslations();
        }

        /// <summary>
        /// A non-Project argument is ignored without error. Unlike the copy constructor, this
        /// copies only the profile fields: ContactDetails and Templates are assigned by reference,
        /// and transits and cables are left as they are. The setters mark the project updated only
        /// for values that differ, and base.CopyFrom runs last.
        /// </summary>
        protected override void CopyFrom(DatabaseEntity other)
        {
            Project s = other as Project;
            if (s == null) return;

            Templates = s.Templates;

            Name = s.Name;
            UseSealModules = s.UseSealModules;
            UseClampingDevice = s.UseClampingDevice;
            SpaceReserve = s.SpaceReserve;
            ContactDetails = s.ContactDetails;

            base.CopyFrom(other);
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public override bool UseDbLocks
        {
            get { return false; }
        }

        /// <summary>
        /// Rebuilt on every construction, including copies, so each instance gets its own table
        /// rather than the source's. Entries are keyed by language and StringType, and the ru-RU
        /// and en-US blocks carry the same keys. The label keys hold text, while their matching
        /// value keys hold empty strings.
        /// </summary>
        private void initDefaultTranslations()
        {
            DEFAULT_TRANSLATIONS = new Dictionary<Translation, string>()
            {
                {new Translation(new Language("ru-RU"), StringType.IND_NO_SIGN_LBL), "Инд. N подп."},
                {new Translation(new Language("ru-RU"), StringType.SIGN_AND_DATE1_LBL), "Подп. и дата"},
                {new Translation(new Language("ru-RU"), StringType.INVENTORY_NO_LBL), "Взам. инв. N"},
                {new Translation(new Language("ru-RU"), StringType.INVENTORY_NO_DUP_LBL), "Инв. N дубл."},
                {new Translation(new Language("ru-RU"), StringType.SIGN_AND_DATE2_LBL), "Подп. и дата"},
                {new Translation(new Language("ru-RU"), StringType.IND_NO_SIGN), ""},
                {new Translation(new Language("ru-RU"), StringType.SIGN_AND_DATE1), ""},
                {new Translation(new Language("ru-RU"), StringType.INVENTORY_NO), ""},
                {new Translation(new Language("ru-RU"), StringType.INVENTORY_NO_DUP), ""},
                {new Translation(new Language("ru-RU"), StringType.SIGN_AND_DATE2), ""},
                {new Translation(new Language("ru-RU"), StringType.CHNG_LBL), "Изм"},
                {new Translation(new Language("ru-RU"), StringType.LIST_LBL1), "Лист"},
                {new Translation(new Language("ru-RU"), StringType.DOC_NO), "N докум"},
                {new Translation(new Language("ru-RU"), StringType.SIGN_LBL), "Подп."},
                {new Translation(new Language("ru-RU"), StringType.DATE_LBL), "Дата"},
                {new Translation(new Language("ru-RU"), StringType.DEV_LBL), "Разраб."},
                {new Translation(new Language("ru-RU"), StringType.DEV), ""},
                {new Translation(new Language("ru-RU"), StringType.CHECK_LBL), "Пров."},
                {new Translation(new Language("ru-RU"), StringType.CHECK), ""},
                {new Translation(new Language("ru-RU"), StringType.TCTL_LBL), "Т.Контр."},
                {new Translation(new Language("ru-RU"), StringType.TCTL), ""},
                {new Translation(new Language("ru-RU"), StringType.NCTL_LBL), "Н.Контр."},
                {new Translation(new Language("ru-RU"), StringType.NCTL), ""},
                {new Translation(new Language("ru-RU"), StringType.APPRV_LBL), "Утв."},
                {new Translation(new Language("ru-RU"), StringType.APPRV), ""},
                {new Translation(new Language("ru-RU"), StringType.LITERA_LBL), "Лит."},
                {new Translation(new Language("ru-RU"), StringType.WEIGHT_LBL), "Масса"},
                {new Translation(new Language("ru-RU"), StringType.SCALE_LBL), "Масштаб"},
                {new Translation(new Language("ru-RU"), StringType.LITERA_1), ""},
                {new Translation(new Language("ru-RU"), StringType.LITERA_2), ""},
                {new Translation(new Language("ru-RU"), StringType.LITERA_3), ""},
                {new Translation(new Language("ru-RU"), StringType.LIST_LBL2), "Лист"},
                {new Translation(new Language("ru-RU"), StringType.LISTS_LBL), "Листов"},

                {new Translation(new Language("en-US"), StringType.IND_NO_SIGN_LBL), "Ind. No sign."},
                {new Translation(new Language("en-US"), StringType.SIGN_AND_DATE1_LBL), "Sign. and date"},
                {new Translation(new Language("en-US"), StringType.INVENTORY_NO_LBL), "Inv. No"},
                {new Translation(new Language("en-US"), StringType.INVENTORY_NO_DUP_LBL), "Inv. No dup."},
                {new Translation(new Language("en-US"), StringType.SIGN_AND_DATE2_LBL), "Sign. and date"},
                {new Translation(new Language("en-US"), StringType.IND_NO_SIGN), ""},
                {new Translation(new Language("en-US"), StringType.SIGN_AND_DATE1), ""},
                {new Translation(new Language("en-US"), StringType.INVENTORY_NO), ""},
                {new Translation(new Language("en-US"), StringType.INVENTORY_NO_DUP), ""},
                {new Translation(new Language("en-US"), StringType.SIGN_AND_DATE2), ""},
                {new Translation(new Language("en-US"), StringType.CHNG_LBL), "Ch."},
                {new Translation(new Language("en-US"), StringType.LIST_LBL1), "List"},
                {new Translation(new Language("en-US"), StringType.DOC_NO), "Doc No"},
                {new Translation(new Language("en-US"), StringType.SIGN_LBL), "Sign."},
                {new Translation(new Language("en-US"), StringType.DATE_LBL), "Date"},
                {new Translation(new Language("en-US"), StringType.DEV_LBL), "Dev."},
                {new Translation(new Language("en-US"), StringType.DEV), ""},
                {new Translation(new Language("en-US"), StringType.CHECK_LBL), "Check."},
                {new Translation(new Language("en-US"), StringType.CHECK), ""},
                {new Translation(new Language("en-US"), StringType.TCTL_LBL), "T.Control"},
                {new Translation(new Language("en-US"), StringType.TCTL), ""},
                {new Translation(new Language("en-US"), StringType.NCTL_LBL), "N.Control"},
                {new Translation(new Language("en-US"), StringType.NCTL), ""},
                {new Translation(new Language("en-US"), StringType.APPRV_LBL), "Appr."},
                {new Translation(new Language("en-US"), StringType.APPRV), ""},
                {new Translation(new Language("en-US"), StringType.LITERA_LBL), "Lit."},
                {new Translation(new Language("en-US"), StringType.WEIGHT_LBL), "Weight"},
                {new Translation(new Language("en-US"), StringType.SCALE_LBL), "Scale"},
                {new Translation(new Language("en-US"), StringType.LITERA_1), ""},
                {new Translation(new Language("en-US"), StringType.LITERA_2), ""},
                {new Translation(new Language("en-US"), StringType.LITERA_3), ""},
                {new Translation(new Language("en-US"), StringType.LIST_LBL2), "List"},
                {new Translation(new Language("en-US"), StringType.LISTS_LBL), "Lists"},
            };
        }

        private EntitiesCollection<Cable> _cables;

        [DataMember]
        [XmlArray]
        public EntitiesCollection<Cable> Cables
        {
            // Created on first read, so callers never see null, even after a serializer or
            // UpdateLinks assigns a new collection.
            get { return _cables ?? (_cables = new EntitiesCollection<Cable>()); }
            set { _cables = value; }
        }

        /// <summary>
        /// Returns a new sorted list on every read, holding only the cables whose CableIndex is not
        /// blank. For example, indices "B2", "A1" and " " give [A1, B2].
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public List<Cable> IndexedCables => Cables.Where(x => !string.IsNullOrWhiteSpace(x.CableIndex)).OrderBy(x => x.CableIndex).ToList();

        /// <summary>
        /// Is false for an empty list, and otherwise true as soon as one indexed cable reports
        /// IsConflictedState.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsConflictInIndexedCables => IndexedCables.Count != 0 && IndexedCables.FirstOrDefault(x => x.IsConflictedState) != null;

        /// <summary>
        /// Subscribed in AddCable. Only a SyncState change on a Cable is forwarded, so bindings on
        /// the conflict flag refresh when a cable's sync state moves.
        /// </summary>
        private void onCableChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Cable) || !e.PropertyName.Equals("SyncState"))
                return;

            OnPropertyChanged("IsConflictInIndexedCables");
        }

        /// <summary>
        /// Nothing checks whether the cable is already present: a second add stores it twice and
        /// subscribes onCableChanged twice. That is why the copy constructor filters by reference
        /// first.
        /// </summary>
        public void AddCable(Cable cable, bool setLocallyModified = true)
        {
            Cables.Add(cable);
            cable.PropertyChanged += onCableChanged;

            if (setLocallyModified)
            {
                SetLocallyUpdatedState();
            }

            OnPropertyChanged("Cables");
            OnPropertyChanged("IndexedCables");
        }

        /// <summary>
        /// The cable stays in Cables, marked deleted, until RemoveDeletedCables runs. Every transit
        /// is asked to unseal it, passing false to UnsealCable.
        /// </summary>
        public void DeleteCable(Cable cable)
        {
            cable.SetLocallyDeletedState();
            Transits.ForEach(x => x.UnsealCable(cable, false));
        }

        /// <summary>
        /// Unsubscribes before removing so a removed cable no longer raises conflict notifications.
        /// Removal is by reference, so an equal but distinct cable is kept.
        /// </summary>
        internal void RemoveCable(Cable cable)
        {
            cable.PropertyChanged -= onCableChanged;
            Cables.RemoveAllByRef(cable);
        }

        /// <summary>
        /// Matches are collected first and removed afterwards, so Cables is not changed while it is
        /// being enumerated.
        /// </summary>
        public void RemoveDeletedCables()
        {
            List<Cable> removedCables = new List<Cable>();

            Cables.ForEach(x =>
            {
                if (x.SyncState == DbSyncState.Deleted)
                {
                    removedCables.Add(x);
                }
            });

            if (removedCables.Count == 0)
            {
                return;
            }

            removedCables.ForEach(x => RemoveCable(x));
        }

        /// <summary>
        /// Matching is exact and case-sensitive. exceptCable lets a caller skip one cable, for
        /// example the one whose index is being checked. Returns the first match, or null when none
        /// is found.
        /// </summary>
        public Cable FindCableByIndex(string index, Cable exceptCable)
        {
            var found = Cables.Where(x => x != exceptCable && x.CableIndex.Equals(index)).ToList();

            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Matches by prefix: "K1" matches "K1" and "K10" but not "AK1". Cables that exceptTransit
        /// already holds are left out. exceptTransit is dereferenced for each candidate, so it must
        /// not be null.
        /// </summary>
        public IList<Cable> FindCablesByIndex(string index, Transit exceptTransit)
        {
            var found = Cables.Where(x => x.CableIndex.StartsWith(index) && exceptTransit.FindCableByIndex(x.CableIndex, null) == null).ToList();

            return found;
        }

        public Cable FindCableById(long id)
        {
            var found = Cables.Where(x => x.Id == id).ToList();

            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Joins, in Transits order, the names of the transits holding a cable with this cable's
        /// index. A cable in T1 and T3 gives "T1-T3"; a cable in no transit gives an empty string.
        /// </summary>
        public string GetRoute(Cable cable)
        {
            StringBuilder builder = new StringBuilder();

            foreach (Transit transit in Transits)
            {
                if (transit.FindCableByIndex(cable.CableIndex, null) != null)
                {
                    builder.AppendFormat("{0}{1}", builder.Length > 0 ? "-" : string.Empty, transit.Name);
                }
            }

            return builder.ToString();
        }

        [IgnoreDataMember]
        [XmlIgnore]

        public Templates Templates { get; set; }

        /// <summary>
        /// Yields one ModulesSource per module template that addModuleStub accepts, in template
        /// order. Templates must already be set.
        /// </summary>
        public IList<ModulesSource> GetModuleGroupdsForStubs(TypeModule type, decimal sectionWidth, Language language)
        {
            List<ModulesSource> result = new List<ModulesSource>();

            Templates.ModuleTemplates.ForEach(x => addModuleStub(result, x, type, sectionWidth, language));

            return result;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so small stubs must match the section width exactly,
        /// while other templates need only fit. With a width of 60, a normal 40 template passes, a
        /// small 40 stub is rejected, a small 60 stub passes and any 80 template is rejected.
        /// </summary>
        private void addModuleStub(List<ModulesSource> result, ModuleTemplate template, TypeModule type, decimal sectionWidth, Language language)
        {
            if (!template.IsAvailable(type) || template.SizeX > sectionWidth || template.IsSmallStub && template.SizeX != sectionWidth)
            {
                return;
            }

            result.Add(new ModulesSource(language)
            {
                Template = template,
                ModuleType = type,
            });
        }

        #region profile

        private string _name = string.Empty;
        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            // Null or empty values are ignored, so a name can never be cleared. Unlike the other
            // profile setters, this one does not call SetLocallyUpdatedState.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                this.SetField(ref _name, value, "Name");
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsDefaultName
        {
            // Compares with the resource text, so a project renamed back to that text counts as
            // default again.
            get { return Name.Equals(Resources.NEW_PROJECT_NAME); }
        }

        private bool _useSealModules;
        [DataMember]
        [XmlAttribute]
        public bool UseSealModules
        {
            get { return _useSealModules; }
            set
            {
                // Returning on an unchanged value keeps a no-op assignment from marking the
                // project updated. The other profile setters follow the same rule.
                if (_useSealModules == value) { return; }
                _useSealModules = value;

                SetLocallyUpdatedState();
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public TypeModule UseTypeModule
        {
            get
            {
                // true maps to Sealing and false maps to Cap.
                return UseSealModules ? TypeModule.Sealing : TypeModule.Cap;
            }
        }

        private bool _useClampingDevice;
        [DataMember]
        [XmlAttribute]
        public bool UseClampingDevice
        {
            get { return _useClampingDevice; }
            set
            {
                if (_useClampingDevice == value) { return; }
                _useClampingDevice = value;

                SetLocallyUpdatedState();
            }
        }

        private decimal _space = 0.0M;
        [DataMember]
        [XmlAttribute]
        public decimal SpaceReserve
        {
            get { return _space; }
            set
            {
                if (_space == value) { return; }
                _space = value;

                // After marking the project updated, each transit, including deleted ones, is told
                // the reserve changed so it can react to the new value.
                SetLocallyUpdatedState();
                if (Transits != null)
                {
                    Transits.ForEach(x => x.NotifySpaceReserveChanged());
                }
            }
        }

        private ContactDetails _contactDetails;
        [DataMember]
        [XmlElement]
        public ContactDetails ContactDetails
        {
            get { return _contactDetails; }
            set
            {
                // Assignment is skipped when the value is the same object or Equals the current
                // one. A null value replaces existing details unless their Equals accepts null,
                // and null over null is skipped by the reference check.
                if (ReferenceEquals(_contactDetails, value)
                    || (_contactDetails != null && _contactDetails.Equals(value))) { return; }
                _contactDetails = value;

                SetLocallyUpdatedState();
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public override bool IsModifiedLocally
        {
            get
            {
                // The project counts as modified when its own state does, or when any transit or
                // cable does. The |= loops visit every child rather than stopping at the first
                // modified one.
                if (base.IsModifiedLocally)
                {
                    return true;
                }
                if (Transits == null)
                {
                    return false;
                }
                bool isChildrentModified = false;
                Transits.ForEach(x => isChildrentModified |= x.IsModifiedLocally);
                Cables.ForEach(x => isChildrentModified |= x.IsModifiedLocally);
                return isChildrentModified;
            }
        }

        /// <summary>
        /// Replaces Cables with a new collection holding only the indexed cables, sorted by index,
        /// so cables with a blank CableIndex are no longer in the project. Each transit then has
        /// Project pointed back at this instance before it updates its own links.
        /// </summary>
        public void UpdateLinks()
        {
            Cables = new EntitiesCollection<Cable>(IndexedCables);
            foreach (Transit transit in Transits)
            {
                transit.Project = this;
                transit.UpdateLinks();
            }
        }

        #endregion profile

        #region transits

        private string _filter = string.Empty;
        [IgnoreDataMember]
        [XmlIgnore]
        public string Filter
        {
            get { return _filter; }
            // There is no equality check: every assignment raises TransitsView, so the filtered
            // view is rebuilt on its next read.
            set
            {
                _filter = value;
                OnPropertyChanged("TransitsView");
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool SortTransits
        {
            // true sorts by Name ascending and false sorts descending. The same Transits instance
            // is refilled through Clear and Add rather than replaced. The project is not marked
            // updated.
            set
            {
                List<Transit> sortedTransits = value ?
                    Transits.OrderBy(x => x.Name).ToList() :
                    Transits.OrderByDescending(x => x.Name).ToList();

                Transits.Clear();
                sortedTransits.ForEach(x => Transits.Add(x));

                OnPropertyChanged("TransitsView");
            }
        }

        /// <summary>
        /// OrderBy is stable, so transits with equal OrderNum keep their current relative order.
        /// </summary>
        public void SortTransitsByOrder()
        {
            List<Transit> sortedTransits = Transits.OrderBy(x => x.OrderNum).ToList();
            Transits.Clear();
            sortedTransits.ForEach(x => Transits.Add(x));

            OnPropertyChanged("TransitsView");
        }

        private EntitiesCollection<Transit> _transits;
        /// <summary>
        /// Holds the last view built by TransitsView, which RemoveDeletedTransits edits in place
        /// instead of rebuilding.
        /// </summary>
        private EntitiesCollection<Transit> _transitsView;

        [DataMember]
        [XmlArray]
        public EntitiesCollection<Transit> Transits
        {
            get { return _transits ?? (_transits = new EntitiesCollection<Transit>()); }
            set { _transits = value; }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public EntitiesCollection<Transit> TransitsView
        {
            // A new collection is built on every read. A blank filter copies all transits;
            // otherwise only names containing the filter as a case-sensitive substring are kept,
            // so "A-" keeps "A-1" and "TA-2" but not "a-1".
            get
            {
                if (string.IsNullOrWhiteSpace(_filter))
                {
                    _transitsView = new EntitiesCollection<Transit>(Transits);
                }
                else
                {
                    _transitsView = new EntitiesCollection<Transit>(Transits.Where(x => string.IsNullOrWhiteSpace(_filter) ||
                                 x.Name.Contains(_filter)));
                }

                return _transitsView;
            }
        }

        /// <summary>
        /// Only the transits receive the new templates; this project's Templates property is left
        /// unchanged.
        /// </summary>
        public void UpdateTemplates(Templates templates)
        {
            foreach (Transit transit in Transits)
            {
                transit.UpdateTemplates(templates);
            }
        }

        #endregion transits

        [IgnoreDataMember]
        [XmlIgnore]
        public DateTime CreateDate { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public DateTime ModifiedDate { get; set; }

        #region transits

        /// <summary>
        /// Counting starts at Transits.Count + 1 and goes up until no name matches
        /// case-insensitively. With three transits using numbers 1, 2 and 4, it tries 4, finds it
        /// taken, and returns the name for 5. The loop ends because the set of transits is finite.
        /// </summary>
        public string UniqueTransitName
        {
            get
            {
                int counter = Transits.Count + 1;
                while (true)
                {
                    string nameCandidate = string.Format(Resources.NEW_TRANSIT_NAME_FORMAT, counter);
                    if (Transits.FirstOrDefault(x => x.Name.ToLower().Equals(nameCandidate.ToLower())) == null)
                    {
                        return nameCandidate;
                    }

                    counter++;
                }
            }
        }

        /// <summary>
        /// The transits not removed: a removed one stays in Transits until the save.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public List<Transit> ActiveTransits => Transits.Where(x => x.SyncState != DbSyncState.Deleted).ToList();

        /// <summary>
        /// Matching is exact and case-sensitive, and transits marked deleted are searched too.
        /// </summary>
        public Transit FindTransitByName(string name, Transit exceptTransit)
        {
            return Transits.FirstOrDefault(x => x != exceptTransit && x.Name.Equals(name));
        }

        public Transit FindTransitById(long id)
        {
            return Transits.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Every transit must have a non-null Template, since each one is dereferenced.
        /// </summary>
        public bool ContainsModularTransits
        {
            get
            {
                return null != Transits.FirstOrDefault(x => x.Template.IsRectangle);
            }
        }

        /// <summary>
        /// Project is set before insertion so the transit is linked when the view change is raised.
        /// By default the transit goes to the front; pushBack appends it instead.
        /// </summary>
        public void AddTransit(Transit transit, bool setLocallyModified = true, bool pushBack = false)
        {
            transit.Project = this;

            if (pushBack)
                Transits.Add(transit);
            else
                Transits.Insert(0, transit);

            if (setLocallyModified)
            {
                SetLocallyUpdatedState();
            }

            OnPropertyChanged("TransitsView");
        }

        /// <summary>
        /// The transit stays in Transits, excluded only from ActiveTransits, until
        /// RemoveDeletedTransits runs.
        /// </summary>
        public void DeleteTransit(Transit transit)
        {
            transit.SetLocallyDeletedState();
        }

        /// <summary>
        /// Drops the transits marked deleted, or only the given one when it is marked deleted.
        /// </summary>
        public void RemoveDeletedTransits(Transit only = null)
        {
            List<Transit> removedTransits = new List<Transit>();

            Transits.ForEach(x =>
            {
                if (x.SyncState == DbSyncState.Deleted && (only == null || x == only))
                {
                    removedTransits.Add(x);
                }
            });

            if (removedTransits.Count == 0)
            {
                return;
            }

            // Removed transits are unlinked from the project by setting Project to null.
            removedTransits.ForEach(x =>
            {
                Transits.Remove(x);
                x.Project = null;
            });

            // Once TransitsView has been read, _transitsView is non-null, so later removals edit
            // that cached collection. A change notification is raised only if no view was ever
            // built.
            if (_transitsView != null)
            {
                removedTransits.ForEach(x => _transitsView.Remove(x));
            }
            else
            {
                OnPropertyChanged("TransitsView");
            }
        }

        /// <summary>
        /// Both indices are positions in Transits, not in the filtered TransitsView.
        /// </summary>
        public void MoveTransit(int oldIndex, int newIndex)
        {
            Transits.Move(oldIndex, newIndex);

            SetLocallyUpdatedState();
            OnPropertyChanged("TransitsView");
        }

        private void copyTransit(Transit transit)
        {
            // The copy is built against this project and appended. It is then given each of the
            // original transit's cables, passing null and true to AddCable, before it rebuilds its
            // own links.
            Transit transitCopy = new Transit(this, transit);
            Transits.Add(transitCopy);

            transit.Cables.ForEach(x => transitCopy.AddCable(x, null, true));
            transitCopy.UpdateLinks();
        }

        #endregion transits

        public void AutoFit(FrameTemplate.TypeFrame typeFrame,
            FrameTemplate.FrameSubType frameSubType = FrameTemplate.FrameSubType.NotRounded)
        {
            // Delegates to every transit in order, including those marked deleted.
            Transits.ForEach(x => x.AutoFit(typeFrame, frameSubType));
        }

        /// <summary>
        /// Deferred iteration: modules are yielded transit by transit as enumeration proceeds, so
        /// changes to Transits during enumeration are seen.
        /// </summary>
        public IEnumerable GetModules()
        {
            foreach (Transit transit in Transits)
            {
                foreach (Module module in transit.Modules)
                {
                    yield return module;
                }
            }
        }

        #region old format compat

        /// <summary>
        /// Drops the removed transits and cables, then recurses into every transit and cable after
        /// the base object.
        /// </summary>
        public override void UnPersist()
        {
            // Called with no argument, so every transit marked deleted is dropped, not just one.
            RemoveDeletedTransits();
            RemoveDeletedCables();
            base.UnPersist();
            foreach (var transit in Transits)
            {
                transit.UnPersist();
            }

            Cables.ForEach(x => x.UnPersist());
        }

        public void UnPersistCablesMarks()
        {
            // Calls UnPersistMark on every cable in Cables, whatever its sync state.
            Cables.ForEach(x => x.UnPersistMark());
        }

        #endregion
    }
}
