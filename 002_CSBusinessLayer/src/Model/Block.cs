/*
 * A block on a frame takes its size from its template and can list the centres of its bolts.
 * Setting the template also marks the block as assigned to a section, as do both constructors that
 * take a template or another block.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;
using System.Collections.Generic;

namespace CS.BusinessLayer.Model
{
    [DataContract]
    [XmlRoot]
    [Table("Blocks")]
    public class Block : DesignEntity
    {
        BlockTemplate _template;

        public Block() { }
        
        public Block(BlockTemplate template)
        {
            Template = template;
            AssignedToSection = true;
        }

        public Block(Block block) : base(block)
        {
            Template = block.Template;
            AssignedToSection = true;
        }

        [DataMember]
        [XmlElement]
        public override Position Position { get => base.Position; set => base.Position = value; }

        [DataMember]
        [XmlElement]
        public BlockTemplate Template
        {
            get => _template;
            set
            {
                _template = value;
                AssignedToSection = true;
                // The template must not be null, since its width and height are read at once into
                // SizeX and SizeY.
                SizeX = _template.Width;
                SizeY = _template.Height;
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public string FullName => Template.PK;

        [IgnoreDataMember]
        [XmlIgnore]
        public List<Position> BoltsCenters
        {
            // Null until the block is placed. Bolts are spaced evenly at mid-height, each in the
            // middle of its share of the width: a 120 wide template with 3 bolts gives x offsets
            // 20, 60 and 100 from the left edge.
            get
            {
                if (!IsPlaced)
                    return null;

                var dx = Template.Width / Template.Bolts;
                var list = new List<Position>();
                for (int i = 0; i < Template.Bolts; i++)
                {
                    list.Add(LeftBottom + new Position(dx * (i + 0.5), (Template.Height / 2d)));
                }
                return list;
            }
        }
    }
}
