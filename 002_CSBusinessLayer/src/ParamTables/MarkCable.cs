/*
 * MarkCable describes a cable mark with a name, an external diameter and a vein description,
 * persisted with database locks enabled. Setters route through SetField with the property name.
 * CopyFrom copies the three own fields and then hands off to the base class. Identity depends on
 * persistence: two persisted marks compare by Id, and two unsaved marks compare by Name and Veins.
 * A persisted mark is never equal to an unsaved one, and GetHashCode switches between the same two
 * keys.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MoreLinq;

namespace CS.BusinessLayer.ParamTables
{
    [DataContract]
    [Table("MarksCables")]
    public class MarkCable : DatabaseEntity, System.IEquatable<MarkCable>
    { 
        #region Declarations
        private string _name = string.Empty;
        /// <summary>
        /// A new mark starts with an external diameter of 3.
        /// </summary>
        private decimal _diameter = 3M; // default value
        private string _veins = string.Empty; 
        #endregion

        #region Overrides
        [IgnoreDataMember]
        [XmlIgnore]
        public override bool UseDbLocks
        {
            get { return true; }
        }

        protected override void CopyFrom(DatabaseEntity other)
        {
            // When other is not a MarkCable, the method returns before base.CopyFrom, so no fields
            // are copied at all.
            var mark = other as MarkCable;
            if (mark == null)
                return;
            Name = mark.Name;
            ExternalDiameter = mark.ExternalDiameter;
            Veins = mark.Veins;
            base.CopyFrom(other);
        }
        #endregion

        #region Properties
        [DataMember]        
        public string Name
        {
            get { return _name; }
            set { this.SetField(ref _name, value, "Name"); }
        }

        [IgnoreDataMember]
        public string DisplayName
        {
            get
            {
                // Example: Name "VVG" and Veins "3x2.5" give "VVG (3x2.5)". An empty Name gives an
                // empty string even when Veins is set.
                if (!string.IsNullOrEmpty(Name))
                    return string.Format("{0} ({1})", Name, Veins);
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        [DataMember]
        [XmlAttribute]
        public decimal ExternalDiameter
        {
            get { return _diameter; }
            set { this.SetField(ref _diameter, value, "ExternalDiameter"); }
        }

        [DataMember]
        [XmlAttribute]
        public string Veins
        {
            get { return _veins; }
            set { this.SetField(ref _veins, value, "Veins"); }
        }

        /// <summary>
        /// Проверяет, пустой ли объект
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsEmpty
        {
            // ExternalDiameter is not considered, so a mark with only a diameter still counts as
            // empty.
            get { return string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Veins); }
        } 
        #endregion

        #region Required implementations
        public bool Equals(MarkCable mark)
        {
            if (mark == null)
            {
                return false;
            }
            // Both marks have been saved, so the database Id alone decides.
            if (IsPersisted && mark.IsPersisted)
                return Id.Equals(mark.Id);
            // Neither mark is saved yet, so equality falls back to the content fields, compared
            // ordinally and case-sensitively.
            if (!IsPersisted && !mark.IsPersisted)
                return Name.Equals(mark.Name) && Veins.Equals(mark.Veins);
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MarkCable);
        }

        public override int GetHashCode()
        {
            // The hash key follows IsPersisted, so the same instance hashes differently before and
            // after it is saved.
            if (!IsPersisted)
                return Name.GetHashCode() + Veins.GetHashCode();
            return Id.GetHashCode();
        }
        #endregion
    }
}
