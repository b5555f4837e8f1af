/*
 * Represents one cable as a persisted, serializable entity whose effective diameter comes from its
 * cable mark when a non-empty mark is set, and from its own stored value otherwise. Setters go
 * through SetField and raise change notifications. Changing the mark also re-announces Diameter
 * and IsDiameterApplicable, because both are derived from it. Equality is decided by the index
 * first, then by the mark, then by the diameter, and GetHashCode follows the same order.
 */
using CS.BusinessLayer.ParamTables;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer.Model
{
    [DataContract]
    [Table("Cables")]
    [XmlRoot]
    public class Cable : DatabaseEntity, IEquatable<Cable>
    {
        #region Fields

        private MarkCable _markCable;
        private string _cableIndex = string.Empty;
        /// <summary>
        /// The getter returns this only while the mark is null or empty; it defaults to 3.0.
        /// </summary>
        private decimal _diameter = 3.0m;
        #endregion        

        #region Constructors
        public Cable()
        {
            
        }

        /// <summary>
        /// Copies through the Diameter getter, so a source with a non-empty mark passes on its
        /// ExternalDiameter. For example, ExternalDiameter 12.5 with a stored 3.0 gives the copy a
        /// stored 12.5.
        /// </summary>
        public Cable(Cable cable)
        {
            CableIndex = cable.CableIndex;
            Diameter = cable.Diameter;
            MarkCable = cable.MarkCable;
        }
        #endregion

        #region Overrides

        protected override void CopyFrom(DatabaseEntity other)
        {
            // A non-Cable argument is ignored entirely, including the base copy.
            Cable cable = other as Cable;
            if (cable == null)
                return;

            CableIndex = cable.CableIndex;
            Diameter = cable.Diameter;
            MarkCable = cable.MarkCable;
            base.CopyFrom(other);
        }

        protected override void AfterResolve(bool fUseDbVersion)
        {
            // Diameter may derive from MarkCable, so it is announced again when the resolve did
            // not use the database version.
            if (!fUseDbVersion)
                OnPropertyChanged("Diameter");
        }
        #endregion

        #region Props

        [IgnoreDataMember]
        [XmlIgnore]
        public override bool UseDbLocks
        {
            get
            {
                return false;
            }
        }

        [DataMember]
        [XmlAttribute]
        public string CableIndex
        {
            get
            {
                return _cableIndex;
            }
            set
            {
                SetField(ref _cableIndex, value, "CableIndex");
            }
        }

        [DataMember]
        [XmlElement]
        public MarkCable MarkCable
        {
            get
            {
                return _markCable;
            }
            set
            {
                // When SetField reports no change, the dependent notifications are skipped.
                if (!SetField(ref _markCable, value, "MarkCable"))
                    return;
                OnPropertyChanged("Diameter");
                OnPropertyChanged("IsDiameterApplicable");
            }

        }

        [DataMember]
        [XmlAttribute]
        public decimal Diameter
        {
            get
            {
                // A non-empty mark overrides the stored value. The setter still writes _diameter,
                // which shows again once the mark is cleared or empty.
                if (MarkCable != null && !MarkCable.IsEmpty)
                    return MarkCable.ExternalDiameter;

                return _diameter;
            }
            set
            {
                SetField(ref _diameter, value, "Diameter");
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsDiameterApplicable
        {
            get
            {
                return MarkCable == null || MarkCable.IsEmpty;
            }
        }
        #endregion

        public bool Equals(Cable cable)
        {
            if (cable == null)
                return false;

            if (ReferenceEquals(this, cable))
                return true;

            // If either side has an index, only the indexes decide: "A" against an empty index is
            // unequal even when the marks match.
            if (!string.IsNullOrEmpty(CableIndex) || !string.IsNullOrEmpty(cable.CableIndex))
                return CableIndex.Equals(cable.CableIndex);

            if (MarkCable == null && cable.MarkCable != null ||
                MarkCable != null && cable.MarkCable == null)
                return false;

            if (MarkCable != null && cable.MarkCable != null)
                return MarkCable.Equals(cable.MarkCable);

            // Reached only when neither cable has an index or a mark.
            return Diameter.Equals(cable.Diameter);
        }

        public void UnPersistMark()
        {
            if (MarkCable != null)
                MarkCable.UnPersist();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Cable);
        }

        public override int GetHashCode()
        {
            // Hashes what Equals compares: the index, else the mark, else the diameter.
            if (!string.IsNullOrEmpty(CableIndex))
                return CableIndex.GetHashCode();
            return MarkCable != null ? MarkCable.GetHashCode() : Diameter.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Index: {0} - {1}", CableIndex, Diameter);
        }
    }
}
