/*
 * A serializable pair of decimal spacings; the one-value constructor sets both, and the two-value
 * constructor takes the horizontal value first.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer.Utility
{
	[DataContract,XmlRoot]
	public class Spacing
	{
		[DataMember, XmlAttribute]
		public decimal Vertical { get; set; }
		[DataMember, XmlAttribute]
		public decimal Horizontal { get; set; }

		public Spacing() { }
		public Spacing(decimal value) {
			Vertical = value;
			Horizontal = value;
		}
		public Spacing(decimal horizontal, decimal vertical)
		{
			Vertical = vertical;
			Horizontal = horizontal;
		}
	}
}
