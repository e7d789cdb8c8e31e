/*
 * Detects words typed with the first two letters capitalised and the rest lowercase, and returns
 * them with only the first letter capitalised when the result passes its checks. Apply filters by
 * shape and script, then accepts the fix if its lowercase form is in the shared Russian or English
 * word sets or the extra Russian list. Otherwise, for Russian only, LooksLikeColloquialRu splits
 * off a two-letter prefix and rejects known short forms, abbreviation-like tails and embedded
 * dictionary words. It then requires a minimum bigram plausibility score. All lookups read the
 * shared LayoutData and ExceptionStore instances.
 */
using System;
using System.Collections.Generic;

namespace Tyrypyry.Core;

public static class CapsFix
{
    /// <summary>
    /// Returns the corrected word if the input looks like a deliberate
    /// mixed-case slip — first two letters uppercase, the rest lowercase,
    /// the lowercased combination being a real dictionary word — otherwise
    /// null. Acronyms (NIE, FBI), shouted words (NEVER), and Names (MacOS)
    /// are skipped because we require the suffix to be all-lowercase.
    /// </summary>
    public static string? Apply(string word)
    {
        // Three letters minimum guarantees a third character to test as lowercase, so 'AB' and
        // shorter inputs return null.
        if (word.Length < 3) return null;
        char first = word[0];
        char second = word[1];
        if (!char.IsUpper(first) || !char.IsUpper(second)) return null;
        if (!char.IsLower(word[2])) return null;

        // Tail must be all-lowercase — otherwise this is an acronym + more.
        for (int i = 2; i < word.Length; i++)
            if (char.IsUpper(word[i])) return null;

        // The first letter fixes the script, and every character, including both capitals, must
        // pass Keymap.IsScriptLetter for that script or null is returned.
        bool isRu = Keymap.IsScriptLetter(first, true);
        foreach (char c in word)
            if (!Keymap.IsScriptLetter(c, isRu))
                return null;  // mixed scripts: keep

        // English words starting with 'I' are skipped, and three-letter
        // English words only pass when they are common short words.
        if (!isRu && first == 'I') return null;
        // The word is lowercased before lookup, so 'THe' is checked as 'the' and passes, while a
        // three-letter English word outside the list returns null.
        if (!isRu && word.Length == 3 && !CommonEnShort.Contains(word.ToLowerInvariant())) return null;

        // Only the second letter is lowered, so 'THe' becomes 'The', keeping the first capital and
        // the already-lowercase tail.
        string corrected = first.ToString() + char.ToLowerInvariant(second) + word.Substring(2);
        // Dictionary sets are queried with the fully lowercased form, while the returned string
        // keeps its leading capital.
        string lowerFix = corrected.ToLowerInvariant();

        LayoutData data = LayoutData.Shared;

        // Strict path: the corrected word is a real dictionary word on its
        // own. Catches most clean cases like 'PRivet' → 'Privet'.
        if (data.WordsRu.Contains(lowerFix) || data.WordsEn.Contains(lowerFix) ||
            ExtraWords.RuExtra.Contains(lowerFix))
            return corrected;

        // Loose path for Russian only — accept colloquial words that the user
        // has typically been typing under unstable caps tracking. Pattern:
        // an abbreviation prefix (тв, жк, мб, …) followed by a tail that
        // isn't itself a valid Russian word (ша, еш, ов, ник, …) and that
        // scores high on the bigram model. So 'ТВопку' lifts to 'Твопку',
        // while 'ТваРи' / 'ТРопку' / 'ТОпку' fall through unchanged.
        // Russian-only loose path — colloquial words like 'Твопку' are
        // entirely Russian-letter; English prefixes don't appear in slips.
        if (!isRu) return null;
        // Reached only for Russian words that missed every dictionary, and the returned text is
        // still corrected, not the lowercase form used for scoring.
        if (!LooksLikeColloquialRu(lowerFix, data)) return null;
        return corrected;
    }

    /// <summary>
    /// Ordinal comparison is enough here because the lookup key is always lowercased before the
    /// check.
    /// </summary>
    private static readonly HashSet<string> CommonEnShort = new(StringComparer.Ordinal)
    {
        "the", "and", "you", "for", "not", "but", "are", "was", "his", "her", "its",
        "our", "out", "who", "why", "how", "now", "new", "old", "one", "two", "ten",
        "can", "may", "has", "had", "did", "say", "see", "get", "got", "let", "put",
        "run", "top", "end", "far", "off", "own", "set", "too", "use", "way", "yes",
        "yet", "all", "any", "day", "few", "big", "man", "men", "war", "win", "job",
        "buy", "add", "ask", "try", "sit",
    };

    // Extra letter combinations beyond ExceptionStore.DefaultAbbreviations that look like Russian
    // colloquial abbreviations. The user has muscle memory for these as
    // standalone tokens, so caps slips on adjacent letters deserve the same
    // forgiveness.
    private static readonly HashSet<string> ExtraAbbrPrefixes = new(StringComparer.Ordinal)
        {
            "тв", "жд", "гп", "мб", "гб", "кб", "тб", "смс", "мтс", "хз",
        };

    /// <summary>
    /// Accept iff the word is shaped like <c>[2-letter prefix][tail]</c>
    /// where the prefix is not a known short form unless it is also a
    /// Russian word, the tail is NOT itself a dictionary word (so we don't
    /// promote genuinely misspelled full words), and the model scores the
    /// result as roughly colloquial Russian.
    /// </summary>
    private static bool LooksLikeColloquialRu(string lower, LayoutData data)
    {
        // A five-letter minimum leaves a tail of at least three letters after the two-letter
        // prefix, so a four-letter word returns false.
        if (lower.Length < 5) return false; // 2 prefix + ≥3 tail

        string prefix = lower.Substring(0, 2);
        string tail = lower.Substring(2);

        // 1. A known short form is rejected unless it is also a real Russian
        //    word. User-added exceptions count.
        bool knownAbbr =
            ExtraAbbrPrefixes.Contains(prefix) ||
            ExtraWords.DefaultKeep.Contains(prefix) ||
            ExceptionStore.DefaultAbbreviations.Contains(prefix) ||
            ExceptionStore.Shared.IsAbbreviation(prefix) ||
            ExceptionStore.Shared.IsIgnored(prefix);

        // A prefix found in any short-form source passes only if the Russian word set also
        // contains it, while a prefix found in none of them continues to the tail checks.
        if (knownAbbr && !data.WordsRu.Contains(prefix)) return false;

        // 2. Tail must NOT be a real word on its own. If it were, the user
        //    likely typed a single-letter slip on a clean word ('PРivet'),
        //    which would have hit the strict path already. If the tail is
        //    itself a known abbreviation shape ('шка', 'ек', 'кам'), don't
        //    promote — those are facts, not typos.
        //
        //    We just check whether the tail STARTS with one of those as a
        //    cheap proxy.
        foreach (string start in AbbrTailStarts)
            if (tail.StartsWith(start, StringComparison.Ordinal)) return false;

        //    Also drop tails that are real words. Length check disambiguates
        //    2-letter ru words ('на', 'за', …) which are exactly the kind of
        //    prefix the user routinely typed under unstable caps.
        if (tail.Length >= 4 && data.WordsRu.Contains(tail))
            return false;

        // Also reject if dropping the first letter yields a real word — that
        // means the input was probably a letter + word fused by typo, not a slip.
        if (lower.Length - 1 >= 5 && data.WordsRu.Contains(lower.Substring(1)))
            return false;

        // 3. The full word must look like Russian by the unigram-normalised
        //    bigram score.
        const double PlausibleRu = -10.5;
        // Scores at or above the threshold are accepted, so a score of exactly -10.5 passes.
        return data.Plausibility(lower, isRu: true) >= PlausibleRu;
    }

    /// <summary>
    /// These are matched with StartsWith, so the one-letter entry 'ш' rejects every tail beginning
    /// with that letter, including 'шка'.
    /// </summary>
    private static readonly string[] AbbrTailStarts =
        { "ш", "эш", "еш", "иш", "уш", "ов", "ев", "ск", "ник", "ам", "ах", "ом", "ой", "ец" };
}
