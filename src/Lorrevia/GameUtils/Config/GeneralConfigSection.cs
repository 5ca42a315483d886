/*
 * Keeps the game's language as a config setting. The constructor picks a default from the system
 * language by mapping it to a display name. It falls back to English when the system language has
 * no mapping or the name is not among Localization.knownLanguages. Gather copies the active
 * language into the setting before a save. Apply pushes the stored language back into
 * Localization, but only if it is a known language.
 */
using System.Linq;
using UnityEngine;

namespace Lorrevia.GameUtils.Config
{
	public class GeneralConfigSection : ConfigSection
	{
		private const string GENERAL = "General";
		private const string LANGUAGE = "Language";

		public GeneralConfigSection()
			: base(GENERAL)
		{
			// Cases that only break keep this value.
			string language = "English";

			switch (Application.systemLanguage)
			{
			    case SystemLanguage.Afrikaans:
			        break;
			    case SystemLanguage.Arabic:
			        language = "ﺔﻴﺑﺮﻌﻟﺍ";
			        break;
			    case SystemLanguage.Basque:
			        break;
			    case SystemLanguage.Belarusian:
			        break;
			    case SystemLanguage.Bulgarian:
			        break;
			    case SystemLanguage.Catalan:
			        break;
			    case SystemLanguage.Chinese:
			    case SystemLanguage.ChineseSimplified:
			    case SystemLanguage.ChineseTraditional:
			        language = "中文";
			        break;
			    case SystemLanguage.Czech:
			        language = "Čeština";
			        break;
			    case SystemLanguage.Danish:
			        language = "Dansk";
			        break;
			    case SystemLanguage.Dutch:
			        language = "Dutch";
			        break;
			    case SystemLanguage.English:
			        break;
			    case SystemLanguage.Estonian:
			        language = "Eesti";
			        break;
			    case SystemLanguage.Faroese:
			        break;
			    case SystemLanguage.Finnish:
			        language = "Suomi";
			        break;
			    case SystemLanguage.French:
			        language = "Français";
			        break;
			    case SystemLanguage.German:
			        language = "Deutsch";
			        break;
			    case SystemLanguage.Greek:
			        break;
			    case SystemLanguage.Hebrew:
			        break;
			    case SystemLanguage.Hungarian:
			        language = "Magyar";
			        break;
			    case SystemLanguage.Icelandic:
			        break;
			    case SystemLanguage.Indonesian:
			        break;
			    case SystemLanguage.Italian:
			        language = "Italiano";
			        break;
			    case SystemLanguage.Japanese:
			        language = "日本語";
			        break;
			    case SystemLanguage.Korean:
			        language = "한국어";
			        break;
			    case SystemLanguage.Latvian:
			        break;
			    case SystemLanguage.Lithuanian:
			        break;
			    case SystemLanguage.Norwegian:
			        language = "Norsk";
			        break;
			    case SystemLanguage.Polish:
			        language = "Polski";
			        break;
			    case SystemLanguage.Portuguese:
			        language = "Português Brasileiro";
			        break;
			    case SystemLanguage.Romanian:
			        language = "Română";
			        break;
			    case SystemLanguage.Russian:
			        language = "Русский";
			        break;
			    case SystemLanguage.SerboCroatian:
			        break;
			    case SystemLanguage.Slovak:
			        break;
			    case SystemLanguage.Slovenian:
			        break;
			    case SystemLanguage.Spanish:
			        language = "Español";
			        break;
			    case SystemLanguage.Swedish:
			        language = "Svenska";
			        break;
			    case SystemLanguage.Thai:
			        language = "ภาษาไทย";
			        break;
			    case SystemLanguage.Turkish:
			        language = "Türkçe";
			        break;
			    case SystemLanguage.Ukrainian:
			        break;
			    case SystemLanguage.Vietnamese:
			        language = "Tiếng  Việt";
			        break;
			    case SystemLanguage.Unknown:
			        break;
			}

			// When knownLanguages is null no check is made, and the mapped name is used as it is.
			if (Localization.knownLanguages != null)
			{
			    // For example, a German system gives Deutsch, and if Deutsch is not a known
			    // language the default becomes English.
			    if (!(Localization.knownLanguages as System.Collections.Generic.IEnumerable<string>).Contains(language))
			    {
			        language = "English";
			    }
			}

			// The parameter's default is the language chosen above, so SetDefaults restores that
			// language rather than plain English.
			AddItem(ConfigParameter.CreateStringParameter(LANGUAGE, language));
		}

		protected override void Gather()
		{
			// Saves whatever language is active at save time, not the last value that was loaded.
			GetItem<string>(LANGUAGE).Value = Localization.language;
			base.Gather();
		}

		public override void Apply()
		{
			base.Apply();

			string language = GetItem<string>(LANGUAGE).Value;
			if (Localization.knownLanguages != null)
			{
			    // An unknown stored name, for example from an edited file, leaves
			    // Localization.language unchanged.
			    if ((Localization.knownLanguages as System.Collections.Generic.IEnumerable<string>).Contains(language))
			    {
			        if (Localization.language != language)
			        {
			            // The log fires only when the language changes, but the assignment below
			            // runs either way.
			            Debug.Log("Setting Language: " + language);
			        }
					Localization.language = language;
			    }
			}
		}
	}
}
