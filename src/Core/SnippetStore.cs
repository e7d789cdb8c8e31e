/*
 * The user's snippets: trigger → expansion pairs kept as one JSON object in snippets.json in the
 * data folder. The Snippets page reads them with Pairs and replaces them all with SetAll; the Engine
 * asks Find for each finished word. Matching ignores layout and case: a word typed with the same
 * keys in the other layout, or in capitals, finds the same trigger (1.0.3, 1.0.4).
 */
using System.Text.Json;

namespace Tyrypyry.Core;

public sealed class SnippetStore
{
    public static SnippetStore Shared { get; } = new();

    public static string FilePath => Path.Combine(AppSettings.DataDir, "snippets.json");

    /// <summary>Guards _pairs; the editor writes on the UI thread, the Engine reads on its own.</summary>
    private readonly object _gate = new();
    /// <summary>Trigger → expansion; looked up case-insensitively, in the order they were saved.</summary>
    private Dictionary<string, string> _pairs;

    private SnippetStore() => _pairs = Load();

    private static Dictionary<string, string> Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return new(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? [],
                           StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex) { Log.Write($"автозамена: {Path.GetFileName(FilePath)} не прочитан — {ex.Message}"); }
        return new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>All pairs, for the editor.</summary>
    public IEnumerable<(string Trigger, string Expansion)> Pairs()
    {
        lock (_gate) return _pairs.Select(p => (p.Key, p.Value)).ToList();
    }

    /// <summary>Replaces every pair with these and writes the file.</summary>
    public void SetAll(IReadOnlyDictionary<string, string> pairs)
    {
        string json;
        lock (_gate)
        {
            _pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (t, e) in pairs) _pairs[t] = e;
            json = JsonSerializer.Serialize(_pairs, new JsonSerializerOptions { WriteIndented = true });
        }
        try { File.WriteAllText(FilePath, json); }
        catch (Exception ex) { Log.Write($"автозамена: {Path.GetFileName(FilePath)} не записан — {ex.Message}"); }
    }

    /// <summary>
    /// The expansion of the trigger that is this word as typed, or the same keys in the other
    /// layout, in any case: «!еуые» and «!TEST» find «!test», «n/l/» finds «т.д.», «ЗюЫю» finds «p.s.».
    /// </summary>
    public string? Find(string typed)
    {
        if (typed.Length == 0) return null;
        lock (_gate)
        {
            if (_pairs.Count == 0) return null;
            foreach (var probe in new[] { typed, Keymap.Convert(typed, true), Keymap.Convert(typed, false) })
                if (_pairs.TryGetValue(probe, out var exp)) return exp;
        }
        return null;
    }

    /// <summary>Is there a trigger of this length? Only such words are logged as misses (1.0.17).</summary>
    public bool HasLength(int length)
    {
        lock (_gate) return _pairs.Keys.Any(k => k.Length == length);
    }
}
