/*
 * Assembly pairs two AssemblyMethod sides with a display name and an image file name. Two
 * instances are equal only when their Id matches and both sides are equal. AssemblyMethod compares
 * sides by PK. The hash sums the two side hashes, so swapped sides hash alike but are still
 * unequal under Equals.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CS.BusinessLayer.Localization;

namespace CS.BusinessLayer.ParamTables
{
    [DataContract]
    [XmlRoot]
    [Table("Assemblies")]
    public class Assembly : LocalizableEntity, System.IEquatable<Assembly>
    {
        #region Required implementations
        public bool Equals(Assembly assembly)
        {
            if (assembly == null)
            {
                return false;
            }
            if (Id != assembly.Id)
            {
                return false;
            }
            // The static object.Equals returns true when both sides are null and false when only
            // one is. Otherwise it calls AssemblyMethod.Equals, which compares PK.
            return Equals(FirstSide, assembly.FirstSide) && Equals(SecondSide, assembly.SecondSide);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Assembly);
        }

        public override int GetHashCode()
        {
            // Id is left out of the hash. Equal instances still hash alike because they must have
            // equal sides.
            return (FirstSide?.GetHashCode() ?? 0) + (SecondSide?.GetHashCode() ?? 0);
        } 
        #endregion

        #region Properties
        [DataMember]
        [XmlElement]
        public AssemblyMethod FirstSide { get; set; }

        [DataMember]
        [XmlElement]
        public AssemblyMethod SecondSide { get; set; }

        [IgnoreDataMember]
        public bool IsDuplication
        {
            get
            {
                // True when both sides have the same PK. It is false when FirstSide is null, even
                // if SecondSide is null too.
                return FirstSide != null && FirstSide.Equals(SecondSide);
            }
        }

        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        [DataMember]
        [XmlAttribute]
        public string Image { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public string ImagePath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Image))
                {
                    return null;
                }
                var dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Example: a directory C:\App and Image "a.png" give "C:\App\assemblies\a.png".
                // The separator is a hard-coded backslash.
                return string.Format(@"{0}\assemblies\{1}", dir, Image);
            }
        }
        #endregion
    }
}
