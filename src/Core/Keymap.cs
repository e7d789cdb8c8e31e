/*
 * Maps each key's characters between the QWERTY and ЙЦУКЕН layouts and retypes text entered in the
 * wrong layout. Two dictionaries, one per direction, are built once from a pair table; Convert
 * works char by char and hands off to DynamicKeymap whenever it is ready. SmartConvert builds on
 * Convert for one word: it keeps trailing marks that should survive, tries addresses when going to
 * Latin, and, given a validator, accepts a full Cyrillic conversion that forms a valid word.
 * SmartConvertPhrase applies it word by word.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tyrypyry.Core;

/// <summary>
/// Соответствие позиций клавиш английской (QWERTY) и русской (ЙЦУКЕН) раскладок
/// и пересчёт текста между ними.
/// </summary>
public static class Keymap
{
    /// <summary>
    /// Characters at the same key position; only lower-case letters are listed, and BuildMap adds
    /// their upper case.
    /// </summary>
    private static readonly (string En, string Ru)[] BasePairs =
    {
        ("`", "ё"),
        ("q", "й"), ("w", "ц"), ("e", "у"), ("r", "к"), ("t", "е"), ("y", "н"), ("u", "г"),
        ("i", "ш"), ("o", "щ"), ("p", "з"), ("[", "х"), ("]", "ъ"), ("a", "ф"), ("s", "ы"),
        ("d", "в"), ("f", "а"), ("g", "п"), ("h", "р"), ("j", "о"), ("k", "л"), ("l", "д"),
        (";", "ж"), ("'", "э"), ("z", "я"), ("x", "ч"), ("c", "с"), ("v", "м"), ("b", "и"),
        ("n", "т"), ("m", "ь"), (",", "б"), (".", "ю"), ("/", "."), ("{", "Х"), ("}", "Ъ"),
        (":", "Ж"), ("\"", "Э"), ("<", "Б"), (">", "Ю"), ("~", "Ё"), ("@", "\""), ("#", "№"),
        ("$", ";"), ("^", ":"), ("&", "?"), ("?", ","), ("|", "/"),
    };

    private static Dictionary<string, string> BuildMap(bool toRu)
    {
        var d = new Dictionary<string, string>();
        foreach (var (en, ru) in BasePairs)
        {
            string from = toRu ? en : ru;
            string to = toRu ? ru : en;
            d[from] = to;
            // Upper case is added only when the English side has case: ("q","й") also gives Q→Й,
            // while ("{","Х") adds nothing.
            if (en.ToLowerInvariant() != en.ToUpperInvariant())
                d[from.ToUpperInvariant()] = to.ToUpperInvariant();
        }
        return d;
    }

    public static readonly Dictionary<string, string> EnToRu = BuildMap(true);
    public static readonly Dictionary<string, string> RuToEn = BuildMap(false);

    public static readonly HashSet<char> TrailingPunctuation = new() { '.', ',', '!', '?', ';', ':', '…' };

    /// <summary>
    /// Пересчёт текста из раскладки в раскладку: каждый символ заменяется парным
    /// из другой раскладки; символы без пары (пробел, цифры, знаки) остаются как есть.
    /// Если готова динамическая раскладка, пересчитывает она.
    /// </summary>
    public static string Convert(string text, bool toCyrillic)
    {
        // ghbdtn maps g→п, h→р, b→и, d→в, t→е, n→т and gives привет; a space or digit has no entry
        // and is copied.
        if (DynamicKeymap.IsReady) return DynamicKeymap.Convert(text, toCyrillic);
        var map = toCyrillic ? EnToRu : RuToEn;
        var sb = new StringBuilder(text.Length);
        foreach (char ch in text)
            sb.Append(map.TryGetValue(ch.ToString(), out var to) ? to : ch.ToString());
        return sb.ToString();
    }

    /// <summary>
    /// Пересчёт одного символа. false — символ не меняется.
    /// </summary>
    public static bool TryMapChar(char c, bool toCyrillic, out char mapped)
    {
        string from = c.ToString();
        string to;
        string converted = DynamicKeymap.IsReady
            ? DynamicKeymap.Convert(from, toCyrillic)
            : (toCyrillic ? EnToRu : RuToEn).TryGetValue(from, out to) ? to : from;
        // Only a one-char result that differs counts; a longer dynamic result leaves mapped as c
        // and returns false.
        mapped = converted.Length == 1 ? converted[0] : c;
        return converted.Length == 1 && converted[0] != c;
    }

    /// <summary>
    /// ё and Ё lie outside the а–я and А–Я ranges, so they are checked apart.
    /// </summary>
    public static bool IsScriptLetter(char c, bool cyrillic) => cyrillic
        ? c is (>= 'а' and <= 'я') or (>= 'А' and <= 'Я') or 'ё' or 'Ё'
        : c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z');

    /// <summary>Слово без символов, не являющихся буквами выбранного алфавита, по краям.</summary>
    public static string ScriptCore(string s, bool cyrillic)
    {
        int start = 0, end = s.Length;
        while (start < end && !IsScriptLetter(s[start], cyrillic)) start++;
        while (end > start && !IsScriptLetter(s[end - 1], cyrillic)) end--;
        // Yields an empty string when s has no letter of that alphabet, e.g. 123; «привет!» gives
        // привет.
        return s[start..end];
    }

    /// <summary>Знаки в конце слова, которые при пересчёте в данную раскладку остаются как есть.</summary>
    private static readonly HashSet<char> KeepToCyrillic        = new() { '.', ',', '!', ';', ':', '…' };
    /// <summary>
    /// The Cyrillic set lacks '?', since that key gives ',' in the Russian map, so a trailing ? is
    /// converted, not kept.
    /// </summary>
    private static readonly HashSet<char> KeepToLatin           = new() { '.', ',', '!', '?', ';', ':', '…' };

    /// <summary>
    /// Остаётся ли знак как есть при пересчёте в указанную раскладку.
    /// </summary>
    private static bool KeepAsIs(char c, bool toCyrillic)
        => (toCyrillic ? KeepToCyrillic : KeepToLatin).Contains(c);

    /// <summary>
    /// Пересчёт с сохранением знаков: в латиницу знаки из KeepToLatin остаются
    /// как есть, в кириллицу — обычный Convert.
    /// </summary>
    public static string ConvertKeepingMarks(string text, bool toCyrillic)
    {
        // To Latin the marks stay wherever they are, so привет. gives ghbdtn. rather than ghbdtn/.
        if (toCyrillic) return Convert(text, true);
        var sb = new StringBuilder(text.Length);
        foreach (char ch in text)
            sb.Append(KeepToLatin.Contains(ch)
                ? ch
                : Convert(ch.ToString(), false));
        return sb.ToString();
    }

    /// <summary>
    /// Пересчёт одного слова. В латиницу сначала проверяется, не получается ли
    /// адрес; в кириллицу при заданном isValidTarget полный пересчёт принимается,
    /// если его буквенная часть — допустимое слово. Иначе знаки в конце слова
    /// сохраняются, а остальное пересчитывается.
    /// </summary>
    public static string SmartConvert(string word, bool toCyrillic,
                                      Func<string, bool>? isValidTarget = null)
    {
        if (!toCyrillic)
        {
            string asIs = ConvertKeepingMarks(word, false);
            // The mark-keeping result is tried as an address first, then the plain conversion.
            if (LayoutDetector.LooksLikeAddress(asIs)) return asIs;
            string conv = Convert(word, false);
            if (LayoutDetector.LooksLikeAddress(conv)) return conv;
        }
        if (toCyrillic && isValidTarget != null)
        {
            string converted = Convert(word, true);
            string probeCore = ScriptCore(converted, true).ToLowerInvariant();
            // k.,k. converts fully to люблю; if the validator accepts it, that is returned,
            // otherwise the trailing '.' is kept below and the result is любл.
            if (probeCore.Length > 0 && isValidTarget(probeCore)) return converted;
        }

        // Знаки в конце слова, которые остаются как есть.
        int hi = word.Length;
        while (hi > 0 && KeepAsIs(word[hi - 1], toCyrillic)) hi--;
        // A word made only of kept marks is returned unchanged.
        if (hi == 0) return word;
        var body = word[..hi];
        string tail = word[hi..];
        return ConvertKeepingMarks(body, toCyrillic) + tail;
    }

    /// <summary>
    /// Пересчёт фразы: каждое слово пересчитывается через SmartConvert,
    /// пробельные символы сохраняются.
    /// </summary>
    public static string SmartConvertPhrase(string text, bool toCyrillic,
                                            Func<string, bool>? isValidTarget = null)
    {
        var sb = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            if (char.IsWhiteSpace(text[i]))
            {
                sb.Append(text[i]);
                i++;
            }
            else
            {
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
                // Whitespace is copied char by char, so runs of spaces, tabs and newlines keep
                // their exact form.
                sb.Append(SmartConvert(text[start..i], toCyrillic, isValidTarget));
            }
        }
        return sb.ToString();
    }

    /// <summary>Слово без завершающей пунктуации.</summary>
    public static string Core(string word)
    {
        // TrailingPunctuation includes '?', unlike KeepToCyrillic, so что?! gives что.
        int end = word.Length;
        while (end > 0 && TrailingPunctuation.Contains(word[end - 1])) end--;
        return word[..end];
    }
}
