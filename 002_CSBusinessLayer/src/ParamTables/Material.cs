/*
 * Material and AssemblyMethod are localizable parameter-table entities keyed by a string PK.
 * Material adds a steel flag and two integer fields. Two materials are equal only when both Id and
 * PK match, while the hash uses PK alone. AssemblyMethod adds RVO and strip flags plus an image
 * file name. Its equality and hash rest on PK only, and Assembly uses that to compare its two
 * sides. ImagePath builds a path under an assemblies folder beside the executing module, or null
 * when no image is set.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CS.BusinessLayer.Localization;

namespace CS.BusinessLayer.ParamTables
{
    [DataContract]
    [XmlRoot]
    [Table("Materials")]
    public class Material : LocalizableEntity, System.IEquatable<Material>
    {
        #region Declarations
        private int _defaultProducts; 
        #endregion

        public bool Equals(Material material)
        {
            if (material == null)
            {
                return false;
            }
            // Id is checked before PK, so materials with the same PK but different Ids are
            // unequal.
            if (Id != material.Id)
            {
                return false;
            }
            return PK.Equals(material.PK);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Material);
        }

        public override int GetHashCode()
        {
            // Hashing only PK keeps equal materials hashing alike, since equality already requires
            // matching PK.
            return PK.GetHashCode();
        }

        #region Properties
        [DataMember]
        [XmlAttribute]
        public string PK { get; set; }

        [DataMember]
        [XmlAttribute]
        public bool IsSteel { get; set; }

        [DataMember]
        [XmlAttribute]
        public int ProductTypes { get; set; }

        [DataMember]
        [XmlAttribute]
        public int DefaultProducts
        {
            get { return _defaultProducts; }
            set { _defaultProducts = value; }
        }

        public override string ToString()
        {
            return PK;
        }
        #endregion
    }

    /// <summary>
    /// Assembly method whose PK alone defines its identity. Assembly compares its FirstSide and
    /// SecondSide through this equality.
    /// </summary>
    [DataContract]
    [XmlRoot]
    [Table("AssemblyMethods")]
    public class AssemblyMethod : LocalizableEntity, System.IEquatable<AssemblyMethod>
    {
        #region Declarations
        private bool _isRVO;
        private bool _isStripRequired;
        #endregion

        #region Required implementations
        public bool Equals(AssemblyMethod method)
        {
            if (method == null)
            {
                return false;
            }
            // Ordinal, case-sensitive comparison. Id and the other properties are ignored, so two
            // rows with the same PK are equal.
            return PK.Equals(method.PK);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AssemblyMethod);
        }

        public override int GetHashCode()
        {
            return PK.GetHashCode();
        }
        #endregion

        #region Properties
        [DataMember]
        [XmlAttribute]
        public string PK { get; set; } = string.Empty;

        [DataMember]
        [XmlAttribute]
        public bool IsRVO
        {
            get { return _isRVO; }
            set { _isRVO = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsStripRequried
        {
            get { return _isStripRequired; }
            set { _isStripRequired = value; }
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
                // IsEmpty uses IsNullOrEmpty, so an image name of only spaces still yields a path.
                // Assembly.ImagePath rejects whitespace.
                if (IsEmpty)
                    return null;
                var dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return string.Format(@"{0}\assemblies\{1}", dir, Image);
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsEmpty
        {
            // ImagePath is null exactly when this is true.
            get { return string.IsNullOrEmpty(Image); }
        } 
        #endregion

        public override string ToString()
        {
            return PK;
        }
    }
}
