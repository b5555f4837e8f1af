/*
 * Describes a frame template: its type, section template, margins, spacing, operating range, hole
 * and rounding dimensions, and derived flags that classify the frame. FrameType maps the type and
 * the flange flag to a product type. GetPK builds a display name from the type, Index and rounding
 * radii, and ToString returns that name. Equality and hashing use the stored PK string, not the
 * name that GetPK builds. Several derived values read SectionTemplate or Margin, so those must be
 * set before the values are read.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Utility;
using System.Xml.Serialization;
using System.Collections.Generic;


namespace CS.BusinessLayer.ParamTables
{

    [DataContract]
    [Table("FramesTemplates")]
    [XmlRoot]
    public class FrameTemplate : LocalizableEntity, IEquatable<FrameTemplate>
    {

        public bool Equals(FrameTemplate template)
        {
            if (template == null)
                return false;
            // Compares stored PK values only, so two frames with the same PK are equal whatever
            // their other fields hold.
            return PK.Equals(template.PK);
           }

        public override bool Equals(object obj)
        {
            return Equals(obj as FrameTemplate);
        }

        public override int GetHashCode()
        {
            // Hashes the same PK that Equals compares, which keeps the two consistent.
            return PK.GetHashCode();
        }

        public enum TypeFrame
        {
            [XmlEnum]
            Normal,
            [XmlEnum]
            Strength,
            [XmlEnum]
            Round,
            [XmlEnum]
            RoundingStrength,
            [XmlEnum]
            Pedestal,
            [XmlEnum]
            AutoMount
        }

        public enum FrameSubType
        {
            NotRounded,
            R20_30,
            R40_50,
            R40_56
        }

        /// <summary>
        /// Тип рамы
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public TypeFrame Type { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so data contract serialization leaves it out, while
        /// XmlSerializer still writes it as a public read/write property.
        /// </summary>
        public FrameSubType SubType { get; set; }
        /// <summary>
        /// Является ли тип рамы прямоугольным
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsRectangle => Type != TypeFrame.Round;

        /// <summary>
        /// Является ли тип рамы круглым
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsRound => Type == TypeFrame.Round;

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsStrength => Type == TypeFrame.Strength;

        /// <summary>
        /// Depends only on the radii, not on Type: any nonzero InnerRoundingRadius or
        /// OuterRoundingRadius makes it true, even when Type is Normal or Strength.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsRoundingStrength => InnerRoundingRadius != 0 || OuterRoundingRadius != 0;

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsNormal => Type == TypeFrame.Normal;

        [IgnoreDataMember]
        [XmlIgnore]
        public ProductType FrameType
        {
            get
            {
                // Every non-round type other than Normal maps to FrameRVMU, including Strength,
                // RoundingStrength, Pedestal and AutoMount.
                if (!IsRound)
                    return IsNormal ? ProductType.FrameRVM : ProductType.FrameRVMU;

                // Round frames split on RoundHasFlange: a non-empty Margin gives FrameRoundFlange
                // and an empty one gives FrameRoundWelding.
                return RoundHasFlange ? ProductType.FrameRoundFlange : ProductType.FrameRoundWelding;
            }
        }

        /// <summary>
        /// Chosen by SectionTemplate.Width, so SectionTemplate must be set: a width of 120 gives
        /// 1.06, and any other width gives 0.632.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public decimal WeightClampingDevice => SectionTemplate.Width == 120 ? (decimal)1.06 : (decimal)0.632;

        /// <summary>
        /// Uses the same width test: 120 gives 0.074, and any other width gives 0.042.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
		public decimal WeightAnchor => SectionTemplate.Width == 120 ? (decimal)0.074 : (decimal)0.042;


        /// <summary>
        /// Индекс типа рамы
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int Index { get; set; }
        /// <summary>
        /// Шаблон секции
        /// </summary>
        [DataMember]
        [XmlElement]
        public SectionTemplate SectionTemplate { get; set; }
        /// <summary>
        /// Максимальное количество секций в одной раме
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int MaxRows { get; set; }
        /// <summary>
        /// Максимальное количество столбцов в одной раме
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int MaxColumns { get; set; }
        /// <summary>
        /// Расстояния от секций до двери
        /// </summary>
        [DataMember]
        [XmlElement]
        public Spacing Spacing { get; set; }
        /// <summary>
        /// Отступы до секций от краёв рам
        /// </summary>
        [DataMember]
        [XmlElement]
        public Margin Margin { get; set; }
        /// <summary>
        /// Размеры рабочего пространства
        /// </summary>
        [DataMember]
        [XmlElement]
        public Range OperatingRange { get; set; }

        /// <summary>
        /// крепежные отступы для колонн РВМ
        /// </summary>               
        [DataMember]
        [XmlElement]
        public Margin MarginMountRVM { get; set; }

        /// <summary>
        /// крепежные отступы для колонн РВО
        /// </summary>               
        [DataMember]
        [XmlElement]
        public Margin MarginMountRVO { get; set; }

        [DataMember]
        [XmlElement]
        public decimal MarginMount { get; set; }
        /// <summary>
        /// A non-empty Margin marks a flanged round frame. This flag also picks the product type in
        /// FrameType and the name suffix in GetPK.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public bool RoundHasFlange => !Margin.IsEmpty;

        /// <summary>
        /// Значение первичного ключа
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string PK { get; set; }

        /// <summary>
        /// Список способов крепления
        /// </summary>
        [DataMember]        
        [XmlElement]
        public List<AssemblyMethod> AssemblyMethods { get; set; }

        /// <summary>
        /// Диаметр проходного отверстия
        /// </summary>
        [DataMember]
        [XmlElement]
        public decimal HolesDiameter { get; set; }

        /// <summary>
        /// Радиус проходного отверстия
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public decimal HolesRadius => HolesDiameter / 2.0m;

        /// <summary>
        /// Расстояние от центра проходного отверстия до фланца
        /// </summary>
        [DataMember]
        [XmlElement]
        public decimal HolesFlangeDistance { get; set; }        

        /// <summary>
        /// Внутренний радиус
        /// </summary>
        [DataMember]
        [XmlElement]
        public int InnerRoundingRadius { get; set; }

        /// <summary>
        /// Внешний радиус
        /// </summary>
        [DataMember]
        [XmlElement]
        public int OuterRoundingRadius { get; set; }

        /// <summary>
        /// Looks up a localized format string for the given language through the "RVO_NAME_FORMAT"
        /// resource id and fills it with Index.
        /// </summary>
        public string GetReturnName(Language language)
        {
            return string.Format(Properties.Specification.ResourceManager.GetString(language.GetLocalizedResId("RVO_NAME_FORMAT")), Index);
        }

        public override string ToString()
        {
            return GetPK();
        }

        public string GetPK()
        {
            // Round frames get "МКС", Index and a flange or welded suffix. All other types fall
            // through to the "РВМ" naming below.
            if (Type == TypeFrame.Round)
                return $"МКС {Index}, {(RoundHasFlange ? "фланец" : "вварная")}";

            var strengthStr = "";
            var radiusStr = "";
            if (IsStrength)
            {
                strengthStr = " У";
            }

            // This check runs after the strength check and overwrites its suffix, so a Strength
            // frame with nonzero radii still gets "УР" instead of " У".
            if (IsRoundingStrength)
            {
                strengthStr = $" УР{InnerRoundingRadius}";
                radiusStr = $" Р{OuterRoundingRadius}";
            }
            // Examples: a Normal frame with Index 5 gives "РВМ 5", and a Strength frame gives "РВМ
            // У 5". Inner radius 20, outer radius 30 and Index 5 give "РВМ УР20 5 Р30".
            return "РВМ" + strengthStr + " " + Index.ToString() + radiusStr;

		}
    }
}
