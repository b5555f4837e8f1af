/*
 * Four decimal edge distances, serialized as XML attributes and compared by value. Width and
 * Height sum opposite sides and are excluded from serialization because they are derived.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer
{
	/// <summary>
	/// Distances from a frame's edges to its sections, in mm.
	/// </summary>
	[DataContract, XmlRoot]
	public class Margin : IEquatable<Margin>
	{
		[DataMember, XmlAttribute]
		public decimal Left { get; set; }
		[DataMember, XmlAttribute]
		public decimal Top { get; set; }
		[DataMember, XmlAttribute]
		public decimal Right { get; set; }
		[DataMember, XmlAttribute]
		public decimal Bottom { get; set; }

		public Margin() { }
		/// <summary>
		/// Left and right take x, top and bottom take y.
		/// </summary>
		public Margin(decimal x, decimal y)
		{
			Left = Right = x;
			Top = Bottom = y;
		}
		public Margin(Margin margin)
		{
			Left = margin.Left;
			Top = margin.Top;
			Right = margin.Right;
			Bottom = margin.Bottom;
		}

		[IgnoreDataMember, XmlIgnore]
		public decimal Width
		{
			// For example, Left 10 and Right 15 give a Width of 25.
			get { return Left + Right; }
		}

		[IgnoreDataMember, XmlIgnore]
		public decimal Height
		{
			get { return Top + Bottom; }
		}

		[IgnoreDataMember, XmlIgnore]
		public bool IsEmpty
		{
			get { return Left == 0 && Top == 0 && Right == 0 && Bottom == 0; }
		}

		public bool Equals(Margin other)
		{
			// Value equality on all four sides; a null argument is never equal.
			return other != null && Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Margin);
		}

		public override int GetHashCode()
		{
			// Combines the same four values that Equals compares, so equal margins give equal
			// hashes.
			return HashCode.Combine(Left, Top, Right, Bottom);
		}
	}
}
