/*
 * Serializable dimensions, seal values, oil value and spacing of one section; PackingHeight and
 * WorkingSpace are computed and left out of serialization.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using CS.BusinessLayer.Utility;

namespace CS.BusinessLayer.ParamTables
{
    [DataContract, XmlRoot]
    public class SectionTemplate
    {
        [DataMember, XmlElement]
        public BlockTemplate BlockTemplate { get; set; } 

        [DataMember, XmlAttribute]
        public decimal Width { get; set; }

        [DataMember, XmlAttribute]
        public decimal Height { get; set; }

        [IgnoreDataMember, XmlIgnore]
        public decimal WorkingSpace {
            get
            {
                // For example, width 120 and height 60 with a block 20 high give 120 × 40 = 4800.
                return Width * PackingHeight;
            }
        }

        [IgnoreDataMember, XmlIgnore]
        public decimal PackingHeight
        {
            get
            {
                // With no block template, nothing is subtracted.
                return Height - (BlockTemplate != null ? (decimal)BlockTemplate.Height : 0.0m);
            }
        }

        [DataMember, XmlAttribute]
        public int WidthSeal { get; set; }

        [DataMember, XmlAttribute]
        public int HeightSeal { get; set; }

        [DataMember, XmlAttribute]
        public int Oil { get; set; }

        private Spacing _spacing;

        [DataMember, XmlElement]
        public Spacing Spacing
        {
            // Created on first read, so the getter never returns null.
            get { return _spacing ?? (_spacing = new Spacing()); }
            set { _spacing = value; }
        }
    }
}
