/*
 * The word lists and the letter statistics drawn from them. The lists ship inside the program as
 * gzip-compressed resources (src/Data/words-ru.txt.gz: Russian word forms of hunspell-ru expanded
 * with unmunch; words-en.txt.gz: Debian's wamerican; lowercase letters and hyphen only, one word a
 * line, sorted by code point). They load once, on first use of Shared, into two word sets, two
 * sorted arrays for prefix queries and two bigram count tables. Plausibility is the weakest letter
 * pair of a word: the lowest log2 of how often the next letter follows the previous one in the
 * list (a bigram count normalised by the count of its first letter), with word starts and ends as
 * letters too. Ordinary words keep it above about -9; a pair the language never writes drops it
 * far lower.
 */
using System.IO.Compression;
using System.Reflection;

namespace Tyrypyry.Core;

/// <summary>Словари русского и английского и статистика буквосочетаний по ним.</summary>
public sealed class LayoutData
{
    private static readonly Lazy<LayoutData> _shared = new(() => new LayoutData());

    /// <summary>Loaded on first use; loading takes about a second.</summary>
    public static LayoutData Shared => _shared.Value;

    /// <summary>Lowercase word forms; compare ordinally.</summary>
    public HashSet<string> WordsRu { get; }
    public HashSet<string> WordsEn { get; }

    private readonly string[] _sortedRu, _sortedEn;
    private readonly Bigrams _ru, _en;

    private LayoutData()
    {
        _sortedRu = Load("words-ru.txt.gz");
        _sortedEn = Load("words-en.txt.gz");
        WordsRu = new HashSet<string>(_sortedRu, StringComparer.Ordinal);
        WordsEn = new HashSet<string>(_sortedEn, StringComparer.Ordinal);
        _ru = new Bigrams(true, _sortedRu);
        _en = new Bigrams(false, _sortedEn);
    }

    /// <summary>The list from the embedded resource, sorted ordinally; empty (and logged) when it cannot be read.</summary>
    private static string[] Load(string resource)
    {
        try
        {
            using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource)
                          ?? throw new FileNotFoundException(resource);
            using var reader = new StreamReader(new GZipStream(s, CompressionMode.Decompress));
            var words = new List<string>(1 << 16);
            for (string? line; (line = reader.ReadLine()) != null;)
                if (line.Length > 0) words.Add(line);
            var a = words.ToArray();
            // The files are written sorted; sorting is only a guard for a hand-made list.
            for (int i = 1; i < a.Length; i++)
                if (string.CompareOrdinal(a[i - 1], a[i]) > 0) { Array.Sort(a, StringComparer.Ordinal); break; }
            return a;
        }
        catch (Exception e)
        {
            Log.Write($"словари: {resource} не загружен — {e.Message}");
            return [];
        }
    }

    /// <summary>
    /// Unigram-normalised bigram score of a lowercase word: the minimum over its letter pairs
    /// (start and end included) of log2(count(ab) / count(a)). A letter outside the language's
    /// alphabet gives negative infinity.
    /// </summary>
    public double Plausibility(string word, bool isRu) => (isRu ? _ru : _en).Score(word);

    /// <summary>Some word of the list begins with <paramref name="prefix"/> (lowercase).</summary>
    public bool HasPrefix(string prefix, bool isRu)
    {
        var a = isRu ? _sortedRu : _sortedEn;
        int i = Array.BinarySearch(a, prefix, StringComparer.Ordinal);
        if (i >= 0) return true;
        i = ~i;
        return i < a.Length && a[i].StartsWith(prefix, StringComparison.Ordinal);
    }

    /// <summary>Letter-pair counts of one language. Index 0 is the word boundary, the last is the hyphen.</summary>
    private sealed class Bigrams
    {
        private readonly bool _ru;
        private readonly int[,] _pair;
        private readonly int[] _first;

        public Bigrams(bool ru, string[] words)
        {
            _ru = ru;
            int n = ru ? 35 : 28;
            _pair = new int[n, n];
            _first = new int[n];
            foreach (var w in words)
            {
                int prev = 0;
                foreach (char c in w)
                {
                    int k = Index(c);
                    if (k < 0) { prev = -1; break; }
                    Count(prev, k);
                    prev = k;
                }
                if (prev >= 0) Count(prev, 0);
            }
        }

        private void Count(int a, int b) { _pair[a, b]++; _first[a]++; }

        /// <summary>Russian: а–я 1–32, ё 33, hyphen 34. English: a–z 1–26, hyphen 27.</summary>
        private int Index(char c) => _ru
            ? c switch { >= 'а' and <= 'я' => c - 'а' + 1, 'ё' => 33, '-' => 34, _ => -1 }
            : c switch { >= 'a' and <= 'z' => c - 'a' + 1, '-' => 27, _ => -1 };

        public double Score(string word)
        {
            if (word.Length == 0) return double.NegativeInfinity;
            double min = 0;
            int prev = 0;
            for (int i = 0; i <= word.Length; i++)
            {
                int k = i < word.Length ? Index(char.ToLowerInvariant(word[i])) : 0;
                if (k < 0) return double.NegativeInfinity;
                // Half a count for a pair never seen keeps the logarithm finite.
                min = Math.Min(min, Math.Log2((_pair[prev, k] + 0.5) / (_first[prev] + 1.0)));
                prev = k;
            }
            return min;
        }
    }
}
