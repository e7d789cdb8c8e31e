/*
 * The layout decision for one typed word, and the web-address test Keymap uses.
 *
 * The Engine calls:
 *   Decide(word, options)       on a finished word (Space / Enter / Tab, or the hotkey's auto pass):
 *                               the text that replaces the word, or null to leave it. The word is the
 *                               token as typed, marks included ("lf?", "([kt,", "GHbdtn", "ghbdtn2").
 *                               Its letters tell the layout it was typed in: Latin → Russian is tried,
 *                               Cyrillic → English; no letters or both scripts → null. The reply is
 *                               the whole token retyped, case fix included (GHbdtn → Привет).
 *   DecidePrefix(prefix, options) for the live fix, from LivePrefixLength letters on, before the word
 *                               ends: the prefix retyped in the other layout when it cannot begin a
 *                               word of its own language but can begin one of the other; null
 *                               otherwise, and always when the exception lists protect it (1.0.22).
 *   DetectOptions.FromSettings(soft, hint) builds the options from AppSettings.
 *
 * Decide, in order: words over 40 characters, words on the ignored or learned list and built-in
 * keep words stay; typed addresses stay; developer mode keeps words of up to three letters, soft
 * mode single and repeated letters; digits are allowed only as a tail after four letters; dotted
 * abbreviations stay. Then a converted word on the always-switch list is switched; Cyrillic typed
 * with dots becomes an address only when its parts are not Russian words; hyphenated words are
 * judged by halves; the rest by the dictionaries (with the user's lists and abbreviations) and,
 * when neither form is a word and the mode is not soft, by Plausibility: the typed form below
 * PlausibleScore in its language, the other at or above.
 */
using System.Text.RegularExpressions;

namespace Tyrypyry.Core;

/// <summary>
/// What a decision depends on. KeepAbbreviations, FixTwoCapitals and DeveloperMode are the user's
/// settings; Soft is the per-app soft mode (only obvious words, single and repeated letters left
/// alone); Hint is the script of the phrase typed so far.
/// </summary>
public sealed record DetectOptions(bool KeepAbbreviations = true, bool FixTwoCapitals = true,
                                   bool DeveloperMode = false, bool Soft = false,
                                   ContextHint Hint = ContextHint.None)
{
    public static DetectOptions FromSettings(bool soft = false, ContextHint hint = ContextHint.None)
    {
        var s = AppSettings.Shared;
        return new(s.KeepAbbreviations, s.FixTwoCapitals, s.DeveloperMode, soft, hint);
    }
}

/// <summary>Решает, набрано ли слово не в той раскладке и во что оно превращается.</summary>
public static class LayoutDetector
{
    /// <summary>Longer strings without spaces (addresses, keys, pasted text) are never switched (1.0.24).</summary>
    public const int MaxWordLength = 40;
    /// <summary>The live fix decides once a word has this many letters (1.0.22).</summary>
    public const int LivePrefixLength = 4;
    /// <summary>The Plausibility a word needs to pass as possible in a language.</summary>
    public const double PlausibleScore = -10.5;

    private static readonly DetectOptions DefaultOptions = new();

    /// <summary>One-letter words; the dictionaries list every letter, which says nothing.</summary>
    private const string OneLetterRu = "абвжикосуя", OneLetterEn = "ai";

    /// <summary>
    /// Слово целиком: во что его превратить, или null — оставить как есть.
    /// </summary>
    public static string? Decide(string word, DetectOptions? options = null)
    {
        var o = options ?? DefaultOptions;
        if (word.Length == 0 || word.Length > MaxWordLength) return null;
        bool hasRu = word.Any(c => Keymap.IsScriptLetter(c, true));
        bool hasEn = word.Any(c => Keymap.IsScriptLetter(c, false));
        if (hasRu == hasEn) return null;
        bool toRu = hasEn;
        if (IsKept(word.ToLowerInvariant())) return null;
        if (toRu && LooksLikeAddress(word)) return null;

        int letters = word.Count(c => Keymap.IsScriptLetter(c, !toRu));
        if (o.DeveloperMode && letters <= 3) return null;
        if (o.Soft && word.Where(char.IsLetter).Select(char.ToLowerInvariant).Distinct().Count() == 1) return null;

        // ghbdtn2 → привет2; gj1 (two letters) and h2o (a digit inside) stay.
        int end = word.Length;
        while (end > 0 && char.IsAsciiDigit(word[end - 1])) end--;
        string body = word[..end], digits = word[end..];
        if (body.Any(char.IsAsciiDigit) || (digits.Length > 0 && letters < 4)) return null;
        if (DottedAbbreviation.IsMatch(body)) return null;

        string? result = DecideBody(body, toRu, letters, o);
        if (result == null) return null;
        result += digits;
        if (o.FixTwoCapitals) result = FixCaps(result, toRu);
        return result == word ? null : result;
    }

    private static string? DecideBody(string body, bool toRu, int letters, DetectOptions o)
    {
        var ex = ExceptionStore.Shared;
        var data = LayoutData.Shared;
        string conv = Keymap.SmartConvert(body, toRu, toRu ? w => IsWord(w, true, o) || ex.IsForceSwap(w) : null);
        string convCore = Core(conv, toRu, out int convStart);
        if (convCore.Length == 0) return null;
        string convLower = convCore.ToLowerInvariant();
        if (ex.IsForceSwap(convLower)) return conv;

        string srcCore = Core(body, !toRu, out _);
        // Typed in English, the word is looked up on the same keys as its Russian letters: "[kt," is
        // not "kt", "e;!" is not "e"; a trailing mark may also be just a mark ("here.", "it.").
        string[] typedForms = toRu && conv.Length == body.Length
            ? [body.Substring(convStart, convCore.Length), Keymap.Core(body.Substring(convStart, convCore.Length))]
            : [srcCore];

        if (!toRu && LooksLikeAddress(conv))
        {
            // вес.кг, см.гл stay: parts that are Russian words or numbers make no address.
            bool russian = srcCore.Split('.').All(p => p.Length > 0 && (p.All(char.IsAsciiDigit) || IsWord(p.ToLowerInvariant(), true, o)));
            return russian || IsWord(srcCore.ToLowerInvariant(), true, o) ? null : conv;
        }

        if (convCore.Contains('-') || typedForms[0].Contains('-'))
            return DecideHyphenated(typedForms[0].ToLowerInvariant(), convLower, toRu, o) ? conv : null;

        bool typedValid = typedForms.Any(f => IsWord(f.ToLowerInvariant(), !toRu, o));
        bool convValid = IsWord(convLower, toRu, o);
        bool upper = letters >= 2 && srcCore.Where(char.IsLetter).All(char.IsUpper);

        if (typedValid)
        {
            // GR → ПК: a listed abbreviation typed in capitals beats a dictionary pair of letters.
            if (convValid && toRu && upper && o.KeepAbbreviations && IsAbbreviation(convLower, o)) return conv;
            // A short word valid both ways goes with the phrase.
            if (convValid && !o.Soft && letters <= 3 && o.Hint == (toRu ? ContextHint.Cyrillic : ContextHint.Latin)) return conv;
            return null;
        }

        // ПК, СХД, ЛКМ stay; only a clear English word under Caps Lock goes: РУДДЩ → HELLO.
        if (!toRu && upper && o.KeepAbbreviations && letters <= 5)
            return convLower.Length >= 3 && data.WordsEn.Contains(convLower) ? conv : null;

        if (convValid) return conv;

        // Neither is a word: letter statistics, on equal terms only. The target must be all letters,
        // and a Cyrillic word must not lose letters to marks ("дружб" is not "lhe").
        if (o.Soft || convLower.Length < 4 || !convLower.All(c => Keymap.IsScriptLetter(c, toRu))) return null;
        if (!toRu && convLower.Length != srcCore.Length) return null;
        string typed = typedForms[^1].ToLowerInvariant();
        double typedScore = toRu && !typed.All(c => Keymap.IsScriptLetter(c, false))
            ? double.NegativeInfinity
            : data.Plausibility(typed, isRu: !toRu);
        return typedScore < PlausibleScore && data.Plausibility(convLower, isRu: toRu) >= PlausibleScore ? conv : null;
    }

    /// <summary>
    /// rnj-nj → кто-то, bp-pf → из-за: the halves that are words weigh their letters, and the heavier
    /// side wins; an English half that is a real word (e-mail, t-shirt) keeps the typed side.
    /// </summary>
    private static bool DecideHyphenated(string typed, string conv, bool toRu, DetectOptions o)
    {
        if (IsWord(conv, toRu, o)) return true;
        if (IsWord(typed, !toRu, o)) return false;
        string[] t = typed.Split('-'), c = conv.Split('-');
        int typedWeight = t.Sum(p => IsWord(p, !toRu, o) ? p.Length : 0);
        int convWeight = c.Sum(p => IsWord(p, toRu, o) ? p.Length : 0);
        return convWeight > typedWeight;
    }

    /// <summary>
    /// Для «чинить на лету»: начало слова (не короче LivePrefixLength букв), пересчитанное в другую
    /// раскладку, если в своём языке так не начинается ни одно слово, а в другом — начинается.
    /// null — не трогать: начало возможно, защищено исключениями или слово ещё короткое.
    /// </summary>
    public static string? DecidePrefix(string prefix, DetectOptions? options = null)
    {
        var o = options ?? DefaultOptions;
        if (o.Soft || prefix.Length > MaxWordLength || prefix.Any(c => char.IsDigit(c) || char.IsWhiteSpace(c))) return null;
        bool hasRu = prefix.Any(c => Keymap.IsScriptLetter(c, true));
        bool hasEn = prefix.Any(c => Keymap.IsScriptLetter(c, false));
        if (hasRu == hasEn) return null;
        bool toRu = hasEn;

        string conv = Keymap.Convert(prefix, toRu);
        string convCore = Core(conv, toRu, out int start);
        // Only marks that stay marks may stand before the letters ("(tck"), none after them.
        if (convCore.Length < LivePrefixLength || start + convCore.Length != conv.Length || conv.Length != prefix.Length
            || conv[..start] != prefix[..start])
            return null;
        string typed = prefix[start..].ToLowerInvariant(), target = convCore.ToLowerInvariant();
        if (!toRu && o.KeepAbbreviations && prefix.Where(char.IsLetter).All(char.IsUpper)) return null;

        var ex = ExceptionStore.Shared;
        bool keep = o.KeepAbbreviations;
        if (IsKept(typed) || ExtraWords.DefaultKeep.Any(w => w.StartsWith(typed, StringComparison.Ordinal))
            || (keep && ex.IsAbbreviation(typed)) || ex.IsProtectedPrefix(typed, keep) || ex.IsDerivative(typed, true, keep))
            return null;
        if (IsPossiblePrefix(typed, !toRu)) return null;
        bool targetPossible = IsPossiblePrefix(target, toRu) || ex.IsForceSwap(target) || ex.IsProtectedPrefix(target, keep)
                              || ex.IsDerivative(target, true, keep);
        return targetPossible ? conv : null;
    }

    /// <summary>Some word of the language, or of the extra Russian words, begins so.</summary>
    private static bool IsPossiblePrefix(string p, bool ru) =>
        p.All(c => Keymap.IsScriptLetter(c, ru) || c == '-')
        && (LayoutData.Shared.HasPrefix(p, ru) || (ru && ExtraWords.RuExtra.Any(w => w.StartsWith(p, StringComparison.Ordinal))));

    /// <summary>A word or abbreviation of the language, on the dictionaries and the user's lists (lowercase).</summary>
    private static bool IsWord(string w, bool ru, DetectOptions o)
    {
        if (w.Length == 0 || !w.All(c => Keymap.IsScriptLetter(c, ru) || c == '-')) return false;
        if (w.Length == 1) return (ru ? OneLetterRu : OneLetterEn).Contains(w[0]);
        var ex = ExceptionStore.Shared;
        return (ru ? LayoutData.Shared.WordsRu : LayoutData.Shared.WordsEn).Contains(w)
               || (ru && (ExtraWords.RuExtra.Contains(w) || ExtraWords.DefaultKeep.Contains(w)))
               || ex.IsIgnored(w) || ex.IsLearned(w) || (o.KeepAbbreviations && ex.IsAbbreviation(w))
               || ex.IsDerivative(w, false, o.KeepAbbreviations);
    }

    /// <summary>On the abbreviation list, or built on a listed one (ссдшники).</summary>
    private static bool IsAbbreviation(string w, DetectOptions o) =>
        ExceptionStore.Shared.IsAbbreviation(w) || ExceptionStore.Shared.IsDerivative(w, false, o.KeepAbbreviations);

    private static readonly char[] EdgeMarks = [.. Keymap.TrailingPunctuation, .. "()[]{}\"'«»-"];
    private static readonly char[] SentenceMarks = [.. Keymap.TrailingPunctuation];

    /// <summary>The typed word, with or without its edge marks, is ignored, learned or built-in.</summary>
    private static bool IsKept(string lower)
    {
        var ex = ExceptionStore.Shared;
        string bare = lower.Trim(EdgeMarks);
        foreach (var w in new[] { lower, bare })
            if (ex.IsIgnored(w) || ex.IsLearned(w) || ExtraWords.DefaultKeep.Contains(w)) return true;
        return false;
    }

    /// <summary>The letters of one script with what lies between them; start is where they begin.</summary>
    private static string Core(string s, bool cyrillic, out int start)
    {
        start = 0;
        int end = s.Length;
        while (start < end && !Keymap.IsScriptLetter(s[start], cyrillic)) start++;
        while (end > start && !Keymap.IsScriptLetter(s[end - 1], cyrillic)) end--;
        return s[start..end];
    }

    /// <summary>The two capitals fix inside the replacement: ПРивет → Привет.</summary>
    private static string FixCaps(string result, bool cyrillic)
    {
        string core = Core(result, cyrillic, out int start);
        return CapsFix.Apply(core) is { } fixedCore
            ? result[..start] + fixedCore + result[(start + core.Length)..]
            : result;
    }

    /// <summary>e.g., C.I.D., U.S.A., т.е.: single letters between dots.</summary>
    private static readonly Regex DottedAbbreviation = new(@"^(\p{L}\.)+\p{L}\.?$", RegexOptions.CultureInvariant);

    private static readonly Regex Email = new(@"^[a-z0-9._%+-]+@[a-z0-9-]+(\.[a-z0-9-]+)*\.[a-z]{2,}$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex Url = new(@"^(https?://|www\.)\S+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex Domain = new(@"^(?:[a-z0-9-]+\.)+([a-z]{2,})(?:/\S*)?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Top-level domains a bare host name must end in to count as an address.</summary>
    private static readonly HashSet<string> Tlds = new(StringComparer.OrdinalIgnoreCase)
    {
        "com", "net", "org", "ru", "su", "ua", "by", "kz", "io", "ai", "dev", "app", "me", "co", "uk",
        "de", "fr", "eu", "us", "info", "biz", "edu", "gov", "tv", "cc", "xyz", "pro", "online", "site",
    };

    /// <summary>
    /// Веб-адрес или почта: user@mail.ru, http://…, www.…, intel.com, google.com/search.
    /// Trailing sentence marks are ignored; a bare host needs a known top-level domain.
    /// </summary>
    public static bool LooksLikeAddress(string text)
    {
        string s = text.TrimEnd(SentenceMarks);
        if (s.Length < 4) return false;
        if (Email.IsMatch(s) || Url.IsMatch(s)) return true;
        var m = Domain.Match(s);
        return m.Success && Tlds.Contains(m.Groups[1].Value);
    }
}
