/// <summary>
/// Small helpers: the suffix of localized art for the current language, and whether the device is slow.
/// </summary>
public static class Misc
{
    /// <summary>
    /// Maps the current localizer language to a two-letter art suffix. Several variants of one
    /// language share a suffix, for example the three Portuguese entries all give "pt". Any
    /// language not listed here, English included, falls to "en".
    /// </summary>
    public static string GetLocaleSuffix()
    {
        switch (EB.Localizer.Current)
        {
            case EB.Language.FRENCH:
                return "fr";
            case EB.Language.GERMAN:
                return "de";
            case EB.Language.ITALIAN:
            case EB.Language.IT:
            case EB.Language.itIT:
                return "it";
            case EB.Language.SPANISH:
            case EB.Language.esES:
                return "es";
            case EB.Language.NIHONGO:
                return "ja";
            case EB.Language.KOREAN:
                return "ko";
            case EB.Language.PT:
            case EB.Language.ptBR:
            case EB.Language.ptPT:
                return "pt";
            case EB.Language.RU:
                return "ru";
            case EB.Language.TR:
                return "tr";
            case EB.Language.cs:
                return "cs";
            default:
                return "en";
        }
    }

    /// <summary>
    /// Defers entirely to the render quality settings' own slow-device test, adding no rule of its
    /// own.
    /// </summary>
    public static bool IsSlow()
    {
        return RenderQualitySettings.IsSlowDevice();
    }
}
