// Replacement for the studio's EB framework: EB.Version (build and device locale), EB.Options, EB.UnitSystem, EB.Country.
using System;
using System.Globalization;

namespace EB
{
    public enum UnitSystem
    {
        Metric,
        Imperial
    }

    public enum Country
    {
        Unknown,
        US,
        AE, AR, BH, BR, CA, CL, CN, CO, CR, DE, EC, ES, FR, HK, IT, JP, KR, KW, MX, OM, PE, PT, QA, RO, RU, SA, SG, TR, TW, VE
    }

    public static partial class Version
    {
        public static string GetVersion()
        {
            return "1.0.0";
        }

        public static int GetChangeList()
        {
            return 0;
        }

        public static string GetBuildInfo()
        {
            return ".NET " + Environment.Version;
        }

        public static string GetCountryCode()
        {
            string name = CultureInfo.CurrentCulture.Name;
            return name.Length >= 5 ? name.Substring(name.Length - 2) : "US";
        }

        public static Country GetCountry()
        {
            return Enum.TryParse(GetCountryCode().ToUpperInvariant(), out Country country) ? country : Country.Unknown;
        }

        // The language the player chose (Localizer.LoadAllFromResources keeps it), else the device locale's; one with
        // no string table answers English.
        public static Language GetDefaultLanguageFromLanguageCode()
        {
            Language language;
            if (!Enum.TryParse(UnityEngine.PlayerPrefs.GetString(Localizer.KeptLanguage), out language))
            {
                language = LocaleLanguage();
            }
            return UnityEngine.Resources.Load("Strings/" + language, typeof(UnityEngine.TextAsset)) != null ? language : Language.ENGLISH_US;
        }

        static Language LocaleLanguage()
        {
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "fr": return Language.FRENCH;
                case "de": return Language.GERMAN;
                case "it": return Language.ITALIAN;
                case "es": return Language.SPANISH;
                case "ja": return Language.NIHONGO;
                case "ko": return Language.KOREAN;
                case "pt": return Language.PT;
                case "ru": return Language.RU;
                case "tr": return Language.TR;
                default: return Language.ENGLISH_US;
            }
        }
    }

    public static partial class Options
    {
        const string ImperialKey = "EB.Options.UseImperial";

        public static UnitSystem defaultUnit { get; set; }

        public static bool UseImperial
        {
            get { return UnityEngine.PlayerPrefs.GetInt(ImperialKey, defaultUnit == UnitSystem.Imperial ? 1 : 0) == 1; }
            set { UnityEngine.PlayerPrefs.SetInt(ImperialKey, value ? 1 : 0); }
        }
    }
}
