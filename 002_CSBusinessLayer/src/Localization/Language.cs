/*
 * Language wraps a culture code and derives from it a CultureInfo, localized resource ids and
 * localized file names. Two languages are equal when their codes match, ignoring case. Translation
 * builds a composite key from a Language, a StringType and an int parameter, with equality and
 * hashing over all three. Translation equality relies on Language equality, so two keys whose
 * codes differ only in case compare equal.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer.Localization
{
    [DataContract]
    [XmlRoot]
    [Table("Languages")]
    public class Language : DatabaseEntity, IEquatable<Language>
    {
        #region Declarations
        /// <summary>
        /// Cache for the CultureInfo property. It is filled on the first read and kept afterwards,
        /// even if Code is later assigned another value.
        /// </summary>
        private CultureInfo _cultureInfo;
        #endregion

        #region Constructors
        public Language()
        {
        }

        public Language(string code)
        {
            Code = code;
        }
        #endregion

        #region Properties
        [DataMember]
        [XmlAttribute]
        public string Code { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public CultureInfo CultureInfo
        {
            get
            {
                if (_cultureInfo == null)
                {
                    // The CultureInfo constructor throws ArgumentNullException for a null Code and
                    // CultureNotFoundException for a code the runtime does not know.
                    _cultureInfo = new CultureInfo(Code);
                }
                return _cultureInfo;
            }
        }
        #endregion

        #region Methods
        public string GetLocalizedResId(string baseResId)
        {
            // Example: baseResId "Title" with Code "en-us" gives "Title_EN_US".
            return string.Format("{0}_{1}", baseResId, Code.ToUpper().Replace('-', '_'));
        }

        public string GetLocalizedFileName(string fileName)
        {
            // Every dot gets the suffix: "help.html" with Code "ru-RU" gives "help_ru_ru.html",
            // and "a.b.txt" gives "a_ru_ru.b_ru_ru.txt".
            return fileName.Replace(".", string.Format("_{0}.", Code.ToLower().Replace('-', '_')));
        }
        #endregion

        #region Required implementations
        public bool Equals(Language language)
        {
            if (language == null)
            {
                return false;
            }
            // Codes "en-US" and "EN-us" are equal here, and GetHashCode uses the same
            // case-insensitive comparer, so such codes also hash alike.
            return string.Equals(language.Code, Code, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Language);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Code);
        }
        #endregion
    }

    /// <summary>
    /// Composite key over language, string type and parameter, with value equality.
    /// </summary>
    internal class Translation : IEquatable<Translation>
    {
        #region Constructors
        public Translation()
        {
        }

        public Translation(Language language, StringType type)
        {
            Language = language;
            Type = type;
        }

        public Translation(Language language, StringType type, int param)
        {
            Language = language;
            Type = type;
            Param = param;
        }
        #endregion

        #region Properties
        public Language Language { get; set; }

        public StringType Type { get; set; }

        public int Param { get; set; }
        #endregion

        #region Required implementations
        public bool Equals(Translation translation)
        {
            if (translation == null)
            {
                return false;
            }
            // The cheap scalar fields are compared first, so Language is examined only when Param
            // and Type already match.
            if (translation.Param != Param || translation.Type != Type)
            {
                return false;
            }
            if (translation.Language == null && Language == null)
            {
                return true;
            }
            // Exactly one side has a null Language, so the keys differ.
            if (translation.Language != null && Language == null || translation.Language == null && Language != null)
            {
                return false;
            }
            return translation.Language.Equals(Language);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Translation);
        }

        public override int GetHashCode()
        {
            // Example: a Language hash of h, Param 2 and Type value 3 give 100 * h + 23.
            return 100 * (Language != null ? Language.GetHashCode() : 0) + 10 * Param + (int)Type;
        }
        #endregion
    }
}
