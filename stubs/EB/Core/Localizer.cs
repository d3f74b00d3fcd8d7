// Replacement for the studio's EB framework: EB.Localizer, string tables per language from Resources "Strings/<LANGUAGE>.json".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace EB
{
    public enum Language
    {
        Unknown,
        UNSELECTED,
        ENGLISH,
        ENGLISH_US,
        FRENCH,
        GERMAN,
        ITALIAN,
        SPANISH,
        NIHONGO,
        KOREAN,
        IT,
        PT,
        RU,
        TR,
        cs,
        esES,
        itIT,
        ptBR,
        ptPT
    }

    public static partial class Localizer
    {
        static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        // A string id inside a label's text, as in "+13  ID_UI_RESULTS_UNIT_SECS" or "5 x ID_UI_GACHAINFO_CARTOKENS".
        static readonly System.Text.RegularExpressions.Regex StringId = new System.Text.RegularExpressions.Regex("ID_[A-Za-z0-9_]+");

        internal const string KeptLanguage = "EB.Localizer.Language";

        public static Language Current { get; private set; } = Language.Unknown;
        public static bool ShowStatuses { get; set; }
        public static bool ShowStringIds { get; set; }

        public static void Clear()
        {
            _strings.Clear();
            Current = Language.Unknown;
        }

        // A language loaded to keep (the player's choice) is the one the device answers at the next launch.
        public static void LoadAllFromResources(Language language, bool keep = false)
        {
            if (keep)
            {
                UnityEngine.PlayerPrefs.SetString(KeptLanguage, language.ToString());
            }
            Current = language;
            UILabel.Localize = text => StringId.Replace(text, id => _strings.TryGetValue(id.Value, out string s) ? s : id.Value);
            var asset = UnityEngine.Resources.Load("Strings/" + language, typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
            if (asset == null || !(JSON.Parse(asset.text) is Hashtable table))
            {
                Debug.LogWarning("Localizer: no string table Strings/" + language);
                return;
            }
            foreach (DictionaryEntry entry in table)
            {
                _strings[(string)entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            }
        }

        public static bool HasString(string id)
        {
            return id != null && _strings.ContainsKey(id);
        }

        public static bool GetString(string id, out string value)
        {
            bool found = HasString(id);
            value = found ? _strings[id] : id;
            if (ShowStringIds)
            {
                value = id;
            }
            else if (ShowStatuses)
            {
                value = (found ? "[00FF00]" : "[FF0000]") + value + "[-]";
            }
            return found;
        }

        public static string GetString(string id)
        {
            GetString(id, out string value);
            return value;
        }

        public static string Format(string id, params object[] args)
        {
            string text = GetString(id);
            if (args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        // A whole number, as the counts and AnimateText's Int format show it mid-count.
        public static string FormatNumber(double value, bool separators)
        {
            return value.ToString(separators ? "#,0" : "0", CultureInfo.InvariantCulture);
        }

        public static string FormatTime(int seconds, bool showHours = true)
        {
            seconds = Math.Max(0, seconds);
            if (!showHours && seconds < 3600)
            {
                return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
            }
            return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        public static string FormatTimeHundredthsSeconds(int hundredths)
        {
            return string.Format("{0}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
        }
    }
}
