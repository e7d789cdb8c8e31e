namespace Tyrypyry.Core;

/// <summary>Translation direction picked from the script of the text.</summary>
public static class TranslateDirection
{
    /// <summary>Pure logic for the picker: Cyrillic → English, otherwise English → Cyrillic.</summary>
    public static (string TransFrom, string TransTo) Of(string text) =>
        StringLayoutExtensions.HasCyrillic(text) ? ("ru", "en") : ("en", "ru");
}
