/*
 * Module is a design element built from a ModuleTemplate: setting the template copies its sizes,
 * and weight, corner radius, exclusion size and sealing range are read from it. Attaching a cable
 * forces the Sealing type, while ToggleType flips between Cap and Sealing only when no cable is
 * attached. GenSpecFullName must run before SpecFullName or ToString return more than an empty
 * string, and SetAsRow overrides the weight reported for the spec. After copying,
 * UpdateLinkToCable swaps the cloned cable for the matching one found in the parent transit.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;

namespace CS.BusinessLayer.Model
{
    [DataContract, Table("Modules"), XmlRoot]
    public class Module : DesignEntity
    {
        #region Fields


        /// <summary>
        /// Members that read the template dereference this field, so Weight, Corners, ExcludeSize
        /// and IsSealingValid with a cable need it set; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private CS.BusinessLayer.ParamTables.ModuleTemplate _template;

        /// <summary>
        /// Custom weight for saving spec values
        /// </summary>
        private decimal? _weightForSpec;

        /// <summary>
        /// A non-null cable means the module seals it.
        /// </summary>
        private Cable _cable;              // Присутствует ли в модуле кабель

        /// <summary>
        /// Stays empty until GenSpecFullName fills it.
        /// </summary>
        private string _specFullName = string.Empty; // Полное описание для спецификации
        /// <summary>
        /// New modules start as Cap.
        /// </summary>
        private CS.BusinessLayer.ParamTables.TypeModule _type = CS.BusinessLayer.ParamTables.TypeModule.Cap;

        #endregion

        #region Construction

        public Module()
        {
        }

        /// <summary>
        /// Copy constructor: keeps the type and rounded corners; the cable is cloned rather than
        /// shared, so the copy can be relinked later through UpdateLinkToCable.
        /// </summary>
        public Module(Module module) : base(module)
        {
            this.Template = module.Template;
            this.Type = module.Type;
            this.RoundingCorners = module.RoundingCorners;
            // Setting the cloned cable through the Cable property sets Type to Sealing again after
            // it was copied.
            if (module.IsWithCable)
                this.Cable = new Cable(module.Cable);
        }

        public Module(CS.BusinessLayer.ParamTables.ModuleTemplate template)
        {
            // Only the template is set, so Type keeps its Cap default.
            this.Template = template;
        }

        #endregion

        #region Properties

        [DataMember, XmlElement]
        public override Position Position { get => base.Position; set => base.Position = value; }

        public void UpdateLinkToCable(Transit parent)
        {
            // A module without a cable has nothing to relink.
            if (this.Cable == null)
                return;

            // The cable is replaced with whatever the parent returns for it; through the Cable
            // setter a non-null result also forces Sealing.
            this.Cable = parent.FindCableForModule(this.Cable);
        }
        #region Template

        [DataMember, XmlElement]
        public CS.BusinessLayer.ParamTables.ModuleTemplate Template
        {
            get
            {
                return _template;
            }
            set
            {
                // The field is set before the sizes are read, so a null template is stored and
                // then throws on the SizeX read.
                _template = value;
                this.SizeX = _template.SizeX;
                this.SizeY = _template.SizeY;
            }
        }

        /// <summary>
        /// Вес элемента в зависимости от типа
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public decimal Weight => this.IsCap ? Template.WeightCAP :
                                                            Template.WeightSealing;
        #endregion

        #region Spec

        /// <summary>
        /// Weight for the concrete row
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public decimal WeightForSpec => _weightForSpec ?? Weight;

        /// <summary>
        /// Set custom weight to display value for the row
        /// </summary>
        /// <param name="sectionSize"></param>
        public void SetAsRow(int sectionSize)
        {
            // The module width is truncated to int and the row count uses integer division: weight
            // 0.5, SizeX 20 and sectionSize 90 give 90 / 20 = 4, so 2.0.
            var sizeRow = (int)this.SizeX;
            decimal result = this.Weight * (sectionSize / sizeRow);
            // Truncates toward zero to three decimals without rounding: 1.2346 becomes 1.234.
            result = (int)(result * 1000) / 1000.0m;
            _weightForSpec = result;
        }

        [IgnoreDataMember, XmlIgnore]
        public string SpecFullName => this._specFullName;

        public override string ToString()
        {
            return this.SpecFullName;
        }

        public void GenSpecFullName(Transit parent, Language language)
        {
            // The type's integer value picks the name variant: Cap gives 1, Sealing 2.
            this._specFullName = this.Template.GetString(language, StringType.SpecName, (int)this.Type);
        }
        #endregion
        /// <summary>
        /// Присоединенный кабель (при наличии)
        /// </summary>
        [DataMember, XmlElement]
        public Cable Cable
        {
            get
            {
                return _cable;
            }
            set
            {
                _cable = value;
                // Attaching a cable forces Sealing; assigning null leaves Type unchanged.
                if (_cable != null)
                    this.Type = CS.BusinessLayer.ParamTables.TypeModule.Sealing;
                OnPropertyChanged("Cable");
            }
        }


        [IgnoreDataMember, XmlIgnore]
        public double UsedSpace
        {
            get
            {
                // A module without a cable counts as using no space.
                if (this.Cable == null) return 0d;
                // Any rounded corner removes one ExcludeSize square, however many corners are set:
                // 20 by 30 with ExcludeSize 5 gives 600 - 25 = 575.
                if (this.RoundingCorners != 0)
                {
                    return this.SizeX * this.SizeY -                            // Area of module minus           
                           this.ExcludeSize * this.ExcludeSize;                 // excluded area
                }
                else
                    return this.SizeX * this.SizeY;                             // Return full module space
            }
        }

        [DataMember, XmlElement]
        public int RoundingCorners { get; set; }


        /// <summary>
        /// Возвращает True если для заявленного в шаблоне диапазона диаметров элемент
        /// герметизирует кабели.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public bool IsSealingValid
        {
            // Without a cable sealing counts as valid; otherwise the template judges the cable
            // diameter.
            get { return (this.Cable == null) ? true : this.Template.IsSealingValid(this.Cable.Diameter); }
        }

        [IgnoreDataMember, XmlIgnore]
        public bool IsWithCable
        {
            get { return (this.Cable != null); }
        }


        public void UnsealCable()
        {
            // Clearing the cable leaves Type as Sealing, since the setter only changes Type for a
            // non-null cable.
            this.Cable = null;
        }
        #region Type
        /// <summary>
        /// Не сделан как системное свойство, потому что не сериализуем. И при рассчетах не должно быть
        /// дополнительных точек срабатывания событий на каждом расчете.
        /// </summary>
        [DataMember, XmlAttribute]
        public CS.BusinessLayer.ParamTables.TypeModule Type
        {
            get { return _type; }
            set { this.SetField(ref _type, value, "Type"); }
        }

        public void ToggleType()
        {
            // A module with a cable keeps its type.
            if (this.Cable != null) return;
            // Only an exact Cap value flips to Sealing; every other value, including Cap |
            // Sealing, becomes Cap.
            var type = IsCap ? TypeModule.Sealing : TypeModule.Cap;
            this.Type = type;
        }

        private bool isTypeApplicable(CS.BusinessLayer.ParamTables.TypeModule type)
        {
            // With no template every type is accepted.
            return (this.Template == null ? true : this.Template.IsAvailable(type));
        }

        [IgnoreDataMember, XmlIgnore]
        public bool IsCap
        {
            get { return (Type == CS.BusinessLayer.ParamTables.TypeModule.Cap); }
        }
        #endregion
        [IgnoreDataMember, XmlIgnore]
        public override CornerRadius Corners
        {
            get
            {
                // Each corner flagged in RoundingCorners gets the template radius, the rest 0: a
                // value of 9 rounds only the two bottom corners.
                var radius = this.Template.RoundingRadius;
                return new CornerRadius()
                {
                    TopRight = (this.RoundingCorners & (int)CornersFlag.RightTop) != 0 ? radius : 0,
                    TopLeft = (this.RoundingCorners & (int)CornersFlag.LeftTop) != 0 ? radius : 0,
                    BottomRight = (this.RoundingCorners & (int)CornersFlag.RightBottom) != 0 ? radius : 0,
                    BottomLeft = (this.RoundingCorners & (int)CornersFlag.LeftBottom) != 0 ? radius : 0,
                };
            }
        }

        [IgnoreDataMember, XmlIgnore]
        public override int ExcludeSize
        {
            // Reads the template, so it needs Template set.
            get => Template.ExcludeSize;
        }
        #endregion
    }
}
