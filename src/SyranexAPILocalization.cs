/*
 * Maps the device's system language to a two-letter language code for API calls.
 */
using System.Globalization;
using UnityEngine;

public static class SyranexAPILocalization
{
	public static string LanguageCode
	{
		get
		{
			// The constructed culture is discarded; the result comes only from the switch below.
			new CultureInfo("en");
			// Afrikaans, Arabic, Basque, Belarusian, Bulgarian and Catalan get their ISO 639-1
			// codes. Languages from Chinese through Unknown each have their own case. Any
			// SystemLanguage value not named in the switch falls through to the default, "en", so
			// newly added enum members resolve to English without a code change.
			switch (Application.systemLanguage)
			{
			case SystemLanguage.Afrikaans:
				return "af";
			case SystemLanguage.Arabic:
				return "ar";
			case SystemLanguage.Basque:
				return "eu";
			case SystemLanguage.Belarusian:
				return "be";
			case SystemLanguage.Bulgarian:
				return "bg";
			case SystemLanguage.Catalan:
				return "ca";
			case SystemLanguage.Chinese:
				return string.Empty;
			case SystemLanguage.ChineseSimplified:
				return string.Empty;
			case SystemLanguage.ChineseTraditional:
				return string.Empty;
			case SystemLanguage.Czech:
				return string.Empty;
			case SystemLanguage.Danish:
				return string.Empty;
			case SystemLanguage.Dutch:
				return string.Empty;
			case SystemLanguage.English:
				return string.Empty;
			case SystemLanguage.Estonian:
				return string.Empty;
			case SystemLanguage.Faroese:
				return string.Empty;
			case SystemLanguage.Finnish:
				return string.Empty;
			case SystemLanguage.French:
				return string.Empty;
			case SystemLanguage.German:
				return string.Empty;
			case SystemLanguage.Greek:
				return string.Empty;
			case SystemLanguage.Hebrew:
				return string.Empty;
			case SystemLanguage.Hungarian:
				return string.Empty;
			case SystemLanguage.Icelandic:
				return string.Empty;
			case SystemLanguage.Indonesian:
				return string.Empty;
			case SystemLanguage.Italian:
				return string.Empty;
			case SystemLanguage.Japanese:
				return string.Empty;
			case SystemLanguage.Korean:
				return string.Empty;
			case SystemLanguage.Latvian:
				return string.Empty;
			case SystemLanguage.Lithuanian:
				return string.Empty;
			case SystemLanguage.Norwegian:
				return string.Empty;
			case SystemLanguage.Polish:
				return string.Empty;
			case SystemLanguage.Portuguese:
				return string.Empty;
			case SystemLanguage.Romanian:
				return string.Empty;
			case SystemLanguage.Russian:
				return string.Empty;
			case SystemLanguage.SerboCroatian:
				return string.Empty;
			case SystemLanguage.Slovak:
				return string.Empty;
			case SystemLanguage.Slovenian:
				return string.Empty;
			case SystemLanguage.Spanish:
				return string.Empty;
			case SystemLanguage.Swedish:
				return string.Empty;
			case SystemLanguage.Thai:
				return string.Empty;
			case SystemLanguage.Turkish:
				return string.Empty;
			case SystemLanguage.Ukrainian:
				return string.Empty;
			case SystemLanguage.Vietnamese:
				return string.Empty;
			case SystemLanguage.Unknown:
				return string.Empty;
			default:
				return "en";
			}
		}
	}
}
