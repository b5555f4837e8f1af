/*
 * Describes a block template that is a data contract, an XML root and a table row. Its sizes,
 * weight and bolt count are serialized, while the clamping-device weight, bolt diameter and bolt
 * outline are computed and excluded from both serializers. Two templates count as equal when Width
 * and Height match, so hashed collections treat blocks of the same size as one entry.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using CS.Engine.Geometry;
using CS.BusinessLayer.Localization;
using System.Xml.Serialization;

namespace CS.BusinessLayer.ParamTables
{
    [DataContract]
    [Table("BlocksTemplates")]
    [XmlRoot]
    public class BlockTemplate : LocalizableEntity, IEquatable<BlockTemplate>
    {
        private PositionList _border;

        [DataMember]
        [XmlAttribute]
        public string PK { get;  set; }

        [DataMember]
        [XmlAttribute]
        public string SchemeName { get;  set; }

        [DataMember]
        [XmlAttribute]
        public string SpecFullName { get;  set; }

        [DataMember]
        [XmlAttribute]
        public string SpecShortName { get;  set; }

        [DataMember]
        [XmlAttribute]
        public int Width { get; set; }

        [DataMember]
        [XmlAttribute]
        public int Height { get;  set; }
        
        [DataMember]
        [XmlAttribute]
        public decimal Weight { get;  set; }

        /// <summary>
        /// Chosen by Width alone: a width of 120 gives 1.06, and any other width gives 0.632.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public decimal WeightClampingDevice => Width == 120 ? (decimal)1.06 : (decimal)0.632;

        [DataMember]
        [XmlAttribute]
        public int Bolts { get;  set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsMoveable { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public double BoltDiameter => 16d;

        /// <summary>
        /// Built lazily on first read from BoltDiameter / 2 - 1 = 7 and 6, then cached in _border.
        /// It never needs rebuilding, because BoltDiameter is a constant.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public PositionList BoltBorder
        {
            get
            {
                if (_border != null)
                    return _border;
                _border = GeomHelper.CreateCircle(BoltDiameter / 2 - 1, 6);
                return _border;
            }
        }

        public bool Equals(BlockTemplate template)
        {
            if (template == null)
                return false;
            // Other fields such as Weight, Bolts and PK do not take part, so templates that differ
            // only in those are equal.
            return Width.Equals(template.Width) && Height.Equals(template.Height);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BlockTemplate);
        }

        public override int GetHashCode()
        {
            // Only Width feeds the hash, which stays consistent with Equals because equal
            // templates always share Width.
            return Width.GetHashCode();
        }
    }
}
