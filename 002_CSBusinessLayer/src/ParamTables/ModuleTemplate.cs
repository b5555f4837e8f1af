/*
 * Describes a module template with sizes, weights, an operating range, a rounding radius and a
 * cut-off percentage, plus flags derived from them. IsAvailable tests a bit mask of module types.
 * IsSealingValid checks a diameter against the operating range. IsUModule classifies the module by
 * how much of its width the range covers. Equality uses SizeX, SizeY and OperatingRange, and
 * ToString returns PK.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Utility;
using System.Xml.Serialization;

namespace CS.BusinessLayer.ParamTables
{
    [DataContract]
    [XmlRoot]
    [Table("ModulesTemplates")]
    public class ModuleTemplate : LocalizableEntity, IEquatable<ModuleTemplate>
    {
        /// <summary>
        /// Returns true when the mask shares any bit with the type's integer value. For example,
        /// AvailableTypes 3 and a type of value 2 give 3 &amp; 2 = 2, so the result is true.
        /// </summary>
        public bool IsAvailable(TypeModule type)
        {
            return (AvailableTypes & (int)type) != 0;
        }

        [DataMember]
        [XmlAttribute]
        public int AvailableTypes
        {
            get { return _availableTypes; }
            set { _availableTypes = value; }
        }

        /// <summary>
        /// The default mask of 2 lets a new template pass only those types whose integer value has
        /// bit 1 set.
        /// </summary>
        private int _availableTypes = 2;


        /// <summary>
        /// Значение первичного ключа
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string PK { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsSmallStub => SizeY <= 10;

        /// <summary>
        /// Ширина модуля в мм
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int SizeX { get; set; }
        /// <summary>
        /// Высота
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int SizeY { get; set; }
        /// <summary>
        /// Вес ЦАП с крепежом, примерно 1 кг для РВМ и 1.2 кг для РВО
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public decimal WeightCAP { get; set; }
        /// <summary>
        /// Вес уплотнения
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public decimal WeightSealing { get; set; }

        /// <summary>
        /// Мин / Макс Р1200 /  970 - 1170
        /// </summary>
        [DataMember]
        [XmlElement]
        public Range OperatingRange { get; set; }
        /// <summary>
        /// Радиус скругления модуля в модуле (для развязки столкновений с окантовкой фланца)
        /// </summary>
        [DataMember]
        [XmlElement]
        public int RoundingRadius { get; set; }

        /// <summary>
        /// Процент отсечения от ширины (от 0 до 100)
        /// </summary>
        [DataMember]
        [XmlElement]
        public int ExcludeSize { get; set; }

        /// <summary>
        /// Ratio of OperatingRange.Delta to SizeX, computed in double arithmetic. A SizeX of 0
        /// gives infinity or NaN rather than an exception, and OperatingRange must be set.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public double OperatingRangeCoverage => (double)OperatingRange.Delta / (double)SizeX;

        /// <summary>
        /// Example: SizeX 100 and Delta 45 give 0.45, which is true through the second test because
        /// SizeX exceeds 90. SizeX 80 with Delta 36 also gives 0.45 but is false.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsUModule => OperatingRangeCoverage >= 0.5 || (SizeX > 90 && OperatingRangeCoverage >= 0.4);

        /// <summary>
        /// Any nonzero RoundingRadius makes the module not moveable.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsMoveable => RoundingRadius == 0;

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsConvex => ExcludeSize != 0;

        public bool IsSealingValid(decimal diameter)
        {
            // Both bounds are inclusive, so a diameter equal to Lower or Upper counts as valid.
            return (decimal)OperatingRange.Lower <= diameter && diameter <= (decimal)OperatingRange.Upper;
        }

        public bool Equals(ModuleTemplate template)
        {
            if (template == null)
                return false;
            // Range equality comes from OperatingRange.Equals. PK, the weights and the rounding
            // values do not take part.
            return SizeX.Equals(template.SizeX) && SizeY.Equals(template.SizeY) && OperatingRange.Equals(template.OperatingRange);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModuleTemplate);
        }

        public override int GetHashCode()
        {
            // The XOR hash stays consistent with Equals, since equal templates share both sizes.
            // Swapped sizes such as 40x60 and 60x40 produce the same hash.
            return SizeX.GetHashCode() ^ SizeY.GetHashCode();
        }

        public override string ToString()
        {
            return PK;
        }
    }
}
