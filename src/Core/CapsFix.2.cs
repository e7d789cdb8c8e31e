/*
 * Fixes a word typed with its first two letters capitalised, such as "THe", by lowering the second
 * letter, and returns the result only when a word list holds it; otherwise null. Cheap shape tests
 * run first, then a same-script test, then the dictionary lookup.
 */
namespace Tyrypyry.Core.Older;

public static class CapsFix
{
    /// <summary>
    /// When cyr is false, a three-letter word not in this set returns null before any lookup.
    /// </summary>
    private static readonly HashSet<string> CommonEnShort = new(StringComparer.Ordinal)
    {
        "the", "and", "you", "for", "not", "but", "are", "was", "his", "her", "its",
        "our", "out", "who", "why", "how", "now", "new", "old", "one", "two", "ten",
        "can", "may", "has", "had", "did", "say", "see", "get", "got", "let", "put",
        "run", "top", "end", "far", "off", "own", "set", "too", "use", "way", "yes",
        "yet", "all", "any", "day", "few", "big", "man", "men", "war", "win", "job",
        "buy", "add", "ask", "try", "sit"
    };

    public static string? Apply(string word)
    {
        if (word.Length < 3) return null;
        char c0 = word[0];
        char c1 = word[1];
        // "THeN" fails in the loop below because of its later capital.
        if (!char.IsUpper(c0) || !char.IsUpper(c1) || !char.IsLower(word[2])) return null;
        for (int i = 2; i < word.Length; i++)
            if (char.IsUpper(word[i])) return null;

        // The first letter sets the script flag, so mixed-script words return null.
        bool cyr = Keymap.IsScriptLetter(c0, true);
        foreach (char ch in word)
            if (!Keymap.IsScriptLetter(ch, cyr)) return null;

        if (!cyr)
        {
            if (c0 == 'I') return null;
            if (word.Length == 3 && !CommonEnShort.Contains(word.ToLowerInvariant())) return null;
        }

        // "THe" becomes "The".
        string candidate = word[0] + char.ToLowerInvariant(c1).ToString() + word[2..];
        string low = candidate.ToLowerInvariant();
        LayoutData d = LayoutData.Shared;
        // The lookup uses the all-lowercase form, but the returned value keeps the capital first
        // letter.
        if (d.WordsRu.Contains(low) || d.WordsEn.Contains(low) || ExtraWords.RuExtra.Contains(low))
            return candidate;
        return null;
    }
}
