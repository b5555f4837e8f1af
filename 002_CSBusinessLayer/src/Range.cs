using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer
{
	/// <summary>
	/// Operating range of cable diameters, Lower to Upper inclusive, in mm. It stays in this
	/// namespace so that it is found before System.Range in the model's files.
	/// </summary>
	[DataContract, XmlRoot]
	public class Range : IEquatable<Range>
	{
		[DataMember, XmlAttribute]
		public int Lower { get; set; }
		[DataMember, XmlAttribute]
		public int Upper { get; set; }

		public Range() { }
		public Range(int lower, int upper)
		{
			Lower = lower;
			Upper = upper;
		}

		[IgnoreDataMember, XmlIgnore]
		public int Delta
		{
			get { return Upper - Lower; }
		}

		public bool IsContains(decimal value)
		{
			return Lower <= value && value <= Upper;
		}

		public bool Equals(Range other)
		{
			return other != null && Lower == other.Lower && Upper == other.Upper;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Range);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Lower, Upper);
		}
	}
}
