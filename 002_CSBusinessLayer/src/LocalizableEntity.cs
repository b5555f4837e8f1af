using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CS.BusinessLayer.Localization;

namespace CS.BusinessLayer
{
	/// <summary>
	/// An entity with strings per language, string type and param (for example a module template's
	/// SpecName per module type). A missing string falls back to DEFAULT_TRANSLATIONS, then to "".
	/// </summary>
	[DataContract, XmlRoot]
	public class LocalizableEntity : DatabaseEntity
	{
		public LocalizableEntity() { }
		public LocalizableEntity(LocalizableEntity entity) : base(entity)
		{
			foreach (var pair in entity.Strings)
				Strings[pair.Key] = pair.Value;
		}

		internal Dictionary<Translation, string> DEFAULT_TRANSLATIONS;

		Dictionary<Translation, string> _strings;
		[IgnoreDataMember, XmlIgnore]
		internal Dictionary<Translation, string> Strings
		{
			get { return _strings ?? (_strings = new Dictionary<Translation, string>()); }
		}

		public string GetString(Language language, StringType type = StringType.SpecName, int param = 0)
		{
			string value;
			var key = new Translation(language, type, param);
			if (Strings.TryGetValue(key, out value))
				return value;
			if (DEFAULT_TRANSLATIONS != null && DEFAULT_TRANSLATIONS.TryGetValue(key, out value))
				return value;
			return string.Empty;
		}

		public void SetString(Language language, StringType type, int param, string value)
		{
			if (GetString(language, type, param) == value)
				return;
			Strings[new Translation(language, type, param)] = value;
			SetLocallyUpdatedState();
		}
	}
}
