/*
 * Converts text typed in the wrong layout between the US Latin and Russian ЙЦУКЕН keyboard
 * positions, one character at a time. Two lookup dictionaries are built once from a pair table,
 * and every conversion uses DynamicKeymap instead whenever it reports ready. Convert is the base
 * step. ConvertKeepingMarks, SmartConvert and SmartConvertPhrase add rules for punctuation,
 * addresses, dictionary words and whitespace. The string extensions test which alphabet a string
 * contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tyrypyry.Core.Older;

// статическое ядро: перевод текста между латинской и кириллической раскладками, без состояния
public static class Keymap
{
    // пары клавиш латиница ↔ кириллица
    private static readonly (string Latin, string Cyrillic)[] BasePairs =
    [
        ("`", "ё"),
        ("q", "й"), ("w", "ц"), ("e", "у"), ("r", "к"), ("t", "е"),
        ("y", "н"), ("u", "г"), ("i", "ш"), ("o", "щ"), ("p", "з"),
        ("[", "х"), ("]", "ъ"),
        ("a", "ф"), ("s", "ы"), ("d", "в"), ("f", "а"), ("g", "п"),
        ("h", "р"), ("j", "о"), ("k", "л"), ("l", "д"), (";", "ж"),
        ("'", "э"),
        ("z", "я"), ("x", "ч"), ("c", "с"), ("v", "м"), ("b", "и"),
        ("n", "т"), ("m", "ь"), (",", "б"), (".", "ю"), ("/", "."),
        ("{", "Х"), ("}", "Ъ"), (":", "Ж"), ("\"", "Э"),
        ("<", "Б"), (">", "Ю"), ("~", "Ё"), ("@", "\""), ("#", "№"),
        ("$", ";"), ("^", ":"), ("&", "?"), ("?", ","), ("|", "/"),
    ];

    /// <summary>
    /// BasePairs must be declared above these fields, because static initializers run in textual
    /// order and BuildMap would otherwise see a null table.
    /// </summary>
    public static readonly Dictionary<string, string> EnToRu = BuildMap(true);
    public static readonly Dictionary<string, string> RuToEn = BuildMap(false);

    /// знаки препинания в конце слова
    public static readonly HashSet<char> TrailingPunctuation = new(".,!?;:…");

    /// <summary>
    /// '?' is missing here, so a trailing '?' converted to Cyrillic becomes ',', since EnToRu maps
    /// it that way. Toward Latin, '?' is kept.
    /// </summary>
    private static readonly HashSet<char> KeepToCyrillic = new(".,!;:…");
    private static readonly HashSet<char> KeepToLatin = new(".,!?;:…");

    /// <summary>
    /// A later pair overwrites an earlier one with the same key. Uppercase entries are added only
    /// when the Latin side has case, so ("q","й") adds "Q"→"Й". For ("[","х") the capital comes
    /// from the separate ("{","Х") pair.
    /// </summary>
    private static Dictionary<string, string> BuildMap(bool toRu)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (latin, cyrillic) in BasePairs)
        {
            var key = toRu ? latin : cyrillic;
            var value = toRu ? cyrillic : latin;
            map[key] = value;
            // заглавные варианты для букв
            if (!string.Equals(latin.ToLowerInvariant(), latin.ToUpperInvariant(),
                StringComparison.Ordinal))
                map[key.ToUpperInvariant()] = value.ToUpperInvariant();
        }
        return map;
    }

    /// <summary>
    /// Characters missing from the map are copied unchanged.
    /// </summary>
    public static string Convert(string text, bool toCyrillic)
    {
        if (DynamicKeymap.IsReady) return DynamicKeymap.Convert(text, toCyrillic);
        var map = toCyrillic ? EnToRu : RuToEn;
        var output = new System.Text.StringBuilder(text.Length);
        foreach (var ch in text)
            output.Append(map.TryGetValue(ch.ToString(), out var mapped) ? mapped : ch.ToString());
        return output.ToString();
    }

    /// перевод одного символа; true, если символ изменился
    public static bool TryMapChar(char c, bool toCyrillic, out char mapped)
    {
        string converted;
        if (DynamicKeymap.IsReady)
            converted = DynamicKeymap.Convert(c.ToString(), toCyrillic);
        else
        {
            var map = toCyrillic ? EnToRu : RuToEn;
            converted = map.TryGetValue(c.ToString(), out var m) ? m : c.ToString();
        }
        // A multi-character or unchanged result gives false, and mapped falls back to c.
        mapped = converted.Length == 1 ? converted[0] : c;
        return converted.Length == 1 && converted[0] != c;
    }

    /// символ — буква заданного алфавита
    public static bool IsScriptLetter(char c, bool cyrillic)
        => cyrillic
            ? ((c >= 'а' && c <= 'я') || c == 'ё' || (c >= 'А' && c <= 'Я') || c == 'Ё')
            : ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'));

    /// часть строки от первой до последней буквы заданного алфавита
    public static string ScriptCore(string s, bool cyrillic)
    {
        // Trims non-letters from both ends. For example, "(привет)," gives "привет", and a string
        // without such letters gives "".
        int start = 0, end = s.Length;
        while (start < end && !IsScriptLetter(s[start], cyrillic)) start++;
        while (end > start && !IsScriptLetter(s[end - 1], cyrillic)) end--;
        return s[start..end];
    }

    private static bool KeepAsIs(char c, bool toCyrillic)
        => (toCyrillic ? KeepToCyrillic : KeepToLatin).Contains(c);

    /// перевод, при котором знаки препинания при переходе в латиницу остаются как есть
    public static string ConvertKeepingMarks(string text, bool toCyrillic)
    {
        // Toward Latin, Convert would turn "привет." into "ghbdtn/", while this method keeps marks
        // and gives "ghbdtn.".
        if (toCyrillic) return Convert(text, true);
        var sb = new System.Text.StringBuilder(text.Length);
        foreach (var ch in text)
            sb.Append(KeepToLatin.Contains(ch)
                ? (object)ch
                : Convert(ch.ToString(), false));
        return sb.ToString();
    }

    /// перевод слова: адреса и слова из словаря распознаются, знаки в конце сохраняются
    public static string SmartConvert(
        string word, bool toCyrillic,
        Func<string, bool>? isValidTarget = null)
    {
        // Toward Latin, the marks-kept form is tried first, then the full conversion. The first
        // one that looks like an address is returned as is.
        if (!toCyrillic)
        {
            var without = ConvertKeepingMarks(word, false);
            if (LayoutDetector.LooksLikeAddress(without)) return without;
            var with = Convert(word, false);
            if (LayoutDetector.LooksLikeAddress(with)) return with;
        }

        // если результат — слово из словаря, переводится всё слово целиком
        if (toCyrillic && isValidTarget is not null)
        {
            // The whole word, trailing keys included, is returned when the lowercased letter core
            // is accepted. This lets trailing ',' or '.' become 'б' or 'ю'.
            var converted = Convert(word, true);
            var core = ScriptCore(converted, true).ToLowerInvariant();
            if (core.Length > 0 && isValidTarget(core)) return converted;
        }

        // Trailing keep-set marks are split off and appended unconverted. For example, "привет!"
        // gives "ghbdtn!", and a word made only of marks is returned unchanged.
        var core_len = word.Length;
        while (core_len > 0 && KeepAsIs(word[core_len - 1], toCyrillic)) core_len--;
        if (core_len == 0) return word;
        var core_part = word[..core_len];
        var tail = word[core_len..];
        return ConvertKeepingMarks(core_part, toCyrillic) + tail;
    }

    /// перевод фразы по словам, пробелы сохраняются
    public static string SmartConvertPhrase(
        string text, bool toCyrillic,
        Func<string, bool>? isValidTarget = null)
    {
        var output = new System.Text.StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            // Each whitespace character is copied as is, so double spaces and tabs survive, and
            // only the runs between them are converted.
            if (char.IsWhiteSpace(text[i])) { output.Append(text[i]); i++; continue; }
            int start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
            output.Append(SmartConvert(text[start..i], toCyrillic, isValidTarget));
        }
        return output.ToString();
    }

    public static string Core(string word)
    {
        int end = word.Length;
        while (end > 0 && TrailingPunctuation.Contains(word[end - 1])) end--;
        return word[..end];
    }
}

/// проверки алфавита в строке
public static class StringLayoutExtensions
{
    /// есть ли символы блока кириллицы U+0400–U+04FF
    public static bool HasCyrillic(this string s)
    {
        // Covers the whole U+0400–U+04FF block, which is wider than IsScriptLetter's Russian
        // letters.
        foreach (var c in s)
            if (c is >= '\u0400' and <= '\u04FF') return true;
        return false;
    }

    /// есть ли латинская буква
    public static bool HasLatinLetter(this string s)
    {
        // Only ASCII letters count.
        foreach (var c in s)
            if (c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z')) return true;
        return false;
    }
}
