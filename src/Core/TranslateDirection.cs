namespace Tyrypyry.Core;

/// <summary>Translation direction picked from the script of the text.</summary>
public static class TranslateDirection
{
    /// <summary>Pure logic for the picker: Cyrillic → English, otherwise English → Cyrillic.</summary>
    public static (string From, string To) Of(string text) =>
        StringLayoutExtensions.HasCyrillic(text) ? ("ru", "en") : ("en", "ru");
}
