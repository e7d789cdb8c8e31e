/*
 * Keeps four lowercase word sets and a per-executable mode map in memory behind one lock. The sets
 * are loaded once from text files in the data directory, fall back to older settings-store arrays,
 * and are seeded on first launch. Every mutation changes a set under the lock, then Save snapshots
 * everything, rewrites all four files in sorted order, stores the app modes in the settings store
 * and raises Changed. A file watcher reloads the word sets after outside edits, but ignores events
 * that arrive within 1.5 s of the store's own write. Lookups expect already-lowercased words,
 * because all sets compare ordinally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Tyrypyry.Core;

/// <summary>
/// Exception stores — with a file backend instead of Defaults. Everything the user curates
/// by hand lives in human-readable txt files that survive reinstall and are fine to share:
///   ignored-words.txt       – never touch
///   force-swap-words.txt    – convert a Cyrillic word that looks correct
///   learned-words.txt       – never ask again
///   abbreviation-words.txt  – Latin abbreviations that shouldn't be reported as foreign
/// One word per line; blank lines and # comments are skipped. Edit the file in any editor and
/// the app picks the change up on its own (FileSystemWatcher), or via a manual reload.
/// Saves from the UI won't make the watcher reload its own write.
/// </summary>
public sealed class ExceptionStore
{
    /// <summary>
    /// Settings-store keys. The three word keys are only read, as a fallback when a word file is
    /// missing or unreadable; the app-mode key is both read and written.
    /// </summary>
    private const string IgnoredKey = "ignoredWords";
    private const string ForceKey = "forceSwapWords";
    private const string LearnedKey = "learnedWords";
    private const string AppModesKey = "appExceptionModes";

    /// <summary>
    /// Created when the type is first used. Construction reads the files, may write them, and
    /// starts the watcher.
    /// </summary>
    public static readonly ExceptionStore Shared = new();

    public static string IgnoredFile      => Path.Combine(AppSettings.DataDir, "ignored-words.txt");
    public static string ForceSwapFile    => Path.Combine(AppSettings.DataDir, "force-swap-words.txt");
    public static string LearnedFile      => Path.Combine(AppSettings.DataDir, "learned-words.txt");
    public static string AbbreviationsFile => Path.Combine(AppSettings.DataDir, "abbreviation-words.txt");

    // One-time seed for the Cyrillic-mistype check (added on first launch; afterwards the file
    // is the source of truth).
    public static string[] DefaultAbbreviations =>
    [
        "бд", "субд", "ос", "по", "пк", "ии", "озу", "пзу", "цп", "гп", "эвм", "пэвм",
        "ит", "вм", "схд", "ссд", "хдд", "лвс", "скс", "сзи", "ибп", "цод", "эцп", "эдо",
        "тз", "ту", "кб", "мб", "гб", "тб", "жк", "атс", "кпд", "рф", "сша", "ссср", "оон",
        "мвд", "фсб", "мчс", "гибдд", "гост", "инн", "снилс", "огрн", "кпп", "ндс", "ооо",
        "ип", "зао", "оао", "пао", "ао", "сми", "дтп", "жкх", "мфц", "вуз", "егэ", "огэ", "днк",
    ];

    /// <summary>
    /// Settings store used for the legacy word arrays, the one-time seed flags and the per-app mode
    /// map.
    /// </summary>
    readonly Defaults _d = AppSettings.Shared.Raw;
    /// <summary>
    /// Guards the four sets and _appModes. Save releases it before touching the disk, so file
    /// writes never run while it is held.
    /// </summary>
    readonly object _gate = new();
    /// <summary>
    /// Serializes whole saves, snapshot and writes together, so a later snapshot is always written
    /// after an earlier one and two saves never write the same file at once.
    /// </summary>
    readonly object _saveGate = new();
    readonly HashSet<string> _ignored, _forceSwap, _learned, _abbr;
    readonly Dictionary<string, string> _appModes;
    FileSystemWatcher? _watcher;
    /// <summary>
    /// UTC time of the last Save. The watcher handler ignores events that arrive within 1500 ms of
    /// it.
    /// </summary>
    DateTime _ownWriteAt = DateTime.MinValue;

    public event Action? Changed;

    private ExceptionStore()
    {
        _ignored   = new HashSet<string>(LoadWords(IgnoredFile, IgnoredKey), StringComparer.Ordinal);
        _forceSwap = new HashSet<string>(LoadWords(ForceSwapFile, ForceKey), StringComparer.Ordinal);
        _learned   = new HashSet<string>(LoadWords(LearnedFile, LearnedKey), StringComparer.Ordinal);
        // Abbreviations have no legacy key, so a missing or unreadable file yields an empty set
        // that only the seed below fills.
        _abbr      = new HashSet<string>(File.Exists(AbbreviationsFile) ? SafeRead(AbbreviationsFile) : [], StringComparer.Ordinal);

        // The stored flag decides seeding, not the file's contents, so abbreviations the user
        // later deletes from the file are not re-added on the next launch.
        if (!_d.GetBool("didSeedAbbreviations", false))
        {
            _abbr.UnionWith(DefaultAbbreviations);
            _d.Set("didSeedAbbreviations", true);
        }

        // Per-app mode overrides: exe name → "off" | "soft".
        var modes = _d.GetStringDict(AppModesKey);
        // Keys are compared case-insensitively, so "Code.exe" and "code.exe" share one mode.
        _appModes = new Dictionary<string, string>(modes, StringComparer.OrdinalIgnoreCase);

        // Default words the editor ships with, seeded only the first time.
        if (!_d.GetBool("didSeedExcExamples", false))
        {
            _ignored.Add("вк");
            _ignored.Add("тг");
            _d.Set("didSeedExcExamples", true);
        }

        // Materialize any missing files so there's something to open and edit.
        if (!File.Exists(IgnoredFile) || !File.Exists(ForceSwapFile) || !File.Exists(LearnedFile) || !File.Exists(AbbreviationsFile))
            Save();
        // Started last, after any initial write, so the constructor's own file creation cannot
        // trigger a reload.
        WatchFiles();
    }

    /// <summary>File backend if it exists; otherwise one-time migration from Defaults.</summary>
    IEnumerable<string> LoadWords(string file, string legacyKey)
    {
        // With no file yet, the array stored under the old settings key is used. The constructor
        // then calls Save because the file is missing, which makes this a one-time migration.
        if (!File.Exists(file)) return _d.GetStringArray(legacyKey);
        try { return ReadWordFile(file); }
        catch (Exception e)
        {
            Log.Write($"исключения: {Path.GetFileName(file)} не прочитан — {e.Message}");
            return _d.GetStringArray(legacyKey);
        }
    }

    static IEnumerable<string> SafeRead(string file)
    {
        // The spread materializes the lazy query inside the try, so an I/O error is caught here
        // rather than during later enumeration.
        try { return [.. ReadWordFile(file)]; }
        catch (Exception e)
        {
            Log.Write($"исключения: {Path.GetFileName(file)} не прочитан — {e.Message}");
            return [];
        }
    }

    /// <summary>
    /// Lines are trimmed and lowercased before filtering. So "  # note" is dropped as a comment, "
    /// БД " becomes "бд", and whitespace-only lines vanish.
    /// </summary>
    static IEnumerable<string> ReadWordFile(string file) =>
        File.ReadAllLines(file)
            .Select(l => l.Trim().ToLowerInvariant())
            .Where(l => l.Length > 0 && !l.StartsWith('#'));

    void WatchFiles()
    {
        try
        {
            // One pattern matches all four list files, so other files in the data directory never
            // trigger reloads.
            _watcher = new FileSystemWatcher(AppSettings.DataDir, "*-words.txt")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
            };
            // Every event outside the skip window schedules its own delayed reload. A burst of
            // events simply reloads several times, and each reload replaces the sets wholesale.
            // The reload runs in a task continuation, so Changed can fire on a background thread.
            FileSystemEventHandler handler = (_, _) =>
            {
                // Own saves also land here — skip them, or the very next user edit in an app would
                // reload from disk and lose the debounced save that was still in flight.
                if ((DateTime.UtcNow - _ownWriteAt).TotalMilliseconds < 1500) return;
                // Editors often write in pieces — wait for the dust to settle.
                _ = Task.Delay(400).ContinueWith(_ => ReloadFromDisk());
            };
            _watcher.Changed += handler;
            _watcher.Created += handler;
            // RenamedEventHandler is a different delegate type, so the shared handler is wrapped.
            // Renames matter because many editors save by renaming a temporary file over the
            // original.
            _watcher.Renamed += (s, e) => handler(s, e);
            _watcher.EnableRaisingEvents = true;
        }
        catch (Exception e)
        {
            // Without the watcher, outside edits are picked up only through an explicit
            // ReloadFromDisk call.
            Log.Write($"исключения: слежение за файлами не включилось — {e.Message}");
        }
    }

    /// <summary>Re-read all four files (after an external edit or a manual reload).</summary>
    public void ReloadFromDisk()
    {
        try
        {
            // Each set is cleared and refilled only if its file exists, so a deleted file leaves
            // that list unchanged instead of emptying it. The file is read before the set is
            // cleared, so a file that is locked or unreadable also leaves its list as it was. App
            // modes are not reloaded, since they live in the settings store.
            lock (_gate)
            {
                if (File.Exists(IgnoredFile)) { var words = ReadWordFile(IgnoredFile); _ignored.Clear(); _ignored.UnionWith(words); }
                if (File.Exists(ForceSwapFile)) { var words = ReadWordFile(ForceSwapFile); _forceSwap.Clear(); _forceSwap.UnionWith(words); }
                if (File.Exists(LearnedFile)) { var words = ReadWordFile(LearnedFile); _learned.Clear(); _learned.UnionWith(words); }
                if (File.Exists(AbbreviationsFile)) { var words = ReadWordFile(AbbreviationsFile); _abbr.Clear(); _abbr.UnionWith(words); }
            }
            Log.Write("исключения: списки перечитаны с диска");
            Changed?.Invoke();
        }
        catch (Exception e) { Log.Write($"исключения: не перечитались — {e.Message}"); }
    }

    // MARK: - Queries (all lowercased)

    public IReadOnlyCollection<string> Ignored { get { lock (_gate) return [.. _ignored]; } }
    /// <summary>
    /// Each collection property returns a fresh copy taken under the lock, so callers can enumerate
    /// it while the store keeps changing.
    /// </summary>
    public IReadOnlyCollection<string> ForceSwap { get { lock (_gate) return [.. _forceSwap]; } }
    public IReadOnlyCollection<string> Learned { get { lock (_gate) return [.. _learned]; } }
    public IReadOnlyDictionary<string, string> AppModes { get { lock (_gate) return new Dictionary<string, string>(_appModes); } }

    /// <summary>
    /// These lookups neither trim nor lowercase, so callers must pass the lowercased word: "БД"
    /// does not match "бд".
    /// </summary>
    public bool IsIgnored(string word) { lock (_gate) return _ignored.Contains(word); }
    public bool IsForceSwap(string word) { lock (_gate) return _forceSwap.Contains(word); }
    public bool IsLearned(string word) { lock (_gate) return _learned.Contains(word); }
    public bool IsAbbreviation(string word) { lock (_gate) return _abbr.Contains(word); }

    /// <summary>"ворд-доб" — a listed abbreviation/ignored stem followed by a known suffix
    /// (ExtraWords.AbbrSuffixes) — everything except exact equality. This tier simply trusts
    /// the root.</summary>
    public bool IsDerivative(string word, bool partial, bool useAbbreviations)
    {
        lock (_gate)
        {
            // k runs from 2 to Length-1, so the stem is at least two letters and the remainder is
            // never empty; an exact stem match therefore returns false. With partial set, the
            // remainder only needs to be a prefix of a suffix, so a word cut off mid-suffix
            // already counts. For example, with "тг" ignored and "шник" listed as a suffix, "тгшн"
            // matches when partial is true and fails when it is false.
            for (int k = 2; k < word.Length; k++)
            {
                var stem = word[..k];
                if (!_ignored.Contains(stem) && !(useAbbreviations && _abbr.Contains(stem))) continue;
                var rest = word[k..];
                foreach (var sfx in ExtraWords.AbbrSuffixes)
                    if (partial ? sfx.StartsWith(rest, StringComparison.Ordinal) : sfx == rest)
                        return true;
            }
            return false;
        }
    }

    /// <summary>A longer boundary word exists with this one as its prefix — switching now would
    /// misfire on a word still being typed ("любой" mid-way through "любо…").</summary>
    public bool IsProtectedPrefix(string partial, bool useAbbreviations)
    {
        // Scans the whole set on every call. Only strictly longer words count, so a listed word
        // equal to the partial does not protect it. Force-swap words are not consulted.
        bool Any(HashSet<string> set, string p)
        {
            foreach (var w in set)
                if (w.Length > p.Length && w.StartsWith(p, StringComparison.Ordinal)) return true;
            return false;
        }
        lock (_gate)
            return Any(_ignored, partial) || Any(_learned, partial) || (useAbbreviations && Any(_abbr, partial));
    }

    public IReadOnlyCollection<string> Abbreviations { get { lock (_gate) return [.. _abbr]; } }
    public List<string> AbbreviationsSorted { get { lock (_gate) return _abbr.OrderBy(x => x, StringComparer.Ordinal).ToList(); } }

    /// <summary>If <paramref name="word"/> has the shape of STEM+abbreviation-suffix (интернет-гуй,
    /// сайт-норма), returns the bare stem — the prompt then suggests teaching it.</summary>
    public static bool TryAbbreviationStem(string word, out string stem)
    {
        stem = "";
        var w = word.Trim().ToLowerInvariant();
        // The word must have at least four letters, all Cyrillic; any digit, Latin letter, hyphen
        // or space makes it return false.
        if (w.Length < 4 || !w.All(c => char.IsLetter(c) && LayoutManager.IsCyrillicChar(c))) return false;
        // guards against false positives: never suggest for a word that is already a known Russian word
        if (LayoutData.Shared.WordsRu.Contains(w)) return false;
        // Stems of 2 to 5 letters are tried shortest first, and each leaves at least two letters
        // of suffix; for a six-letter word, k runs from 2 to 4. The first stem whose remainder is
        // a listed suffix decides the result. If that stem is itself a Russian dictionary word,
        // the method returns false without trying longer stems.
        for (int k = 2; k <= Math.Min(5, w.Length - 2); k++)
        {
            var suffix = w[k..];
            if (Array.IndexOf(ExtraWords.AbbrSuffixes, suffix) >= 0) // ExtraWords.AbbrSuffixes — same protection as the model uses
            {
                var candidate = w[..k];
                if (LayoutData.Shared.WordsRu.Contains(candidate)) return false;
                stem = candidate;
                return true;
            }
        }
        return false;
    }

    // MARK: - Mutations

    public void AddAbbreviation(string word) { var w = word.Trim().ToLowerInvariant(); if (w.Length == 0) return; lock (_gate) _abbr.Add(w); Save(); }
    /// <summary>
    /// Removal lowercases the word but does not trim it, unlike the Add methods.
    /// </summary>
    public void RemoveAbbreviation(string word) { lock (_gate) _abbr.Remove(word.ToLowerInvariant()); Save(); }

    /// <summary>Per-app mode: "" = follow global, "off", "soft".</summary>
    public string AppMode(string exeName)
    {
        if (string.IsNullOrEmpty(exeName)) return "";
        lock (_gate) return _appModes.TryGetValue(exeName, out var m) ? m : "";
    }

    /// <summary>
    /// A null or empty mode deletes the entry, which AppMode then reports as "" (follow global).
    /// </summary>
    public void SetAppMode(string exeName, string mode)
    {
        lock (_gate)
        {
            if (string.IsNullOrEmpty(mode)) _appModes.Remove(exeName);
            else _appModes[exeName] = mode;
        }
        Save();
    }

    public void RemoveApp(string exeName)
    {
        lock (_gate) _appModes.Remove(exeName);
        Save();
    }

    /// <summary>
    /// Adding to ignored removes the word from force-swap, and AddForceSwap does the reverse, so
    /// these two calls never leave a word in both lists.
    /// </summary>
    public void AddIgnored(string word) { var w = word.Trim().ToLowerInvariant(); if (w.Length == 0) return; lock (_gate) { _ignored.Add(w); _forceSwap.Remove(w); } Save(); }
    public void RemoveIgnored(string word) { lock (_gate) _ignored.Remove(word.ToLowerInvariant()); Save(); }
    public void AddForceSwap(string word) { var w = word.Trim().ToLowerInvariant(); if (w.Length == 0) return; lock (_gate) { _forceSwap.Add(w); _ignored.Remove(w); } Save(); }
    public void RemoveForceSwap(string word) { lock (_gate) _forceSwap.Remove(word.ToLowerInvariant()); Save(); }
    public List<string> ForceSwapSorted { get { lock (_gate) return _forceSwap.OrderBy(x => x, StringComparer.Ordinal).ToList(); } }

    /// <summary>Replace the whole list — called from the editor's save button.</summary>
    public void SetIgnored(IEnumerable<string> words)
    {
        // Replaces the whole ignored set. Entries are trimmed and lowercased, and blank ones are
        // dropped.
        lock (_gate) { _ignored.Clear(); foreach (var w in words.Select(x => x.Trim().ToLowerInvariant()).Where(x => x.Length > 0)) _ignored.Add(w); }
        Save();
    }

    public List<string> IgnoredSorted { get { lock (_gate) return _ignored.OrderBy(x => x, StringComparer.Ordinal).ToList(); } }

    public void AddLearned(string word) { var w = word.Trim().ToLowerInvariant(); if (w.Length == 0) return; lock (_gate) _learned.Add(w); Save(); }
    public void RemoveLearned(string word) { lock (_gate) _learned.Remove(word.ToLowerInvariant()); Save(); }
    public void ClearLearned() { lock (_gate) _learned.Clear(); Save(); }
    public List<string> LearnedSorted { get { lock (_gate) return _learned.OrderBy(x => x, StringComparer.Ordinal).ToList(); } }

    void Save()
    {
        string[] ignored, force, learned, abbr;
        Dictionary<string, string> modes;
        lock (_saveGate)
        {
            // Everything is copied under the lock and written after the lock is released. The files
            // therefore reflect one consistent snapshot even if another mutation arrives during the
            // writes. That mutation's own save waits at _saveGate and writes after this one.
            lock (_gate)
            {
                ignored = [.. _ignored.OrderBy(x => x, StringComparer.Ordinal)];
                force = [.. _forceSwap.OrderBy(x => x, StringComparer.Ordinal)];
                learned = [.. _learned.OrderBy(x => x, StringComparer.Ordinal)];
                abbr = [.. _abbr.OrderBy(x => x, StringComparer.Ordinal)];
                modes = new Dictionary<string, string>(_appModes);
            }

            // Stamped before the first write, so watcher events caused by these writes fall inside the
            // 1500 ms skip window.
            _ownWriteAt = DateTime.UtcNow;
            WriteWordFile(IgnoredFile, ignored);
            WriteWordFile(ForceSwapFile, force);
            WriteWordFile(LearnedFile, learned);
            WriteWordFile(AbbreviationsFile, abbr);
            // Per-app modes are app preferences, not curated word lists — they stay in the settings store.
            _d.Set(AppModesKey, modes);
            _d.Save();
        }
        // Changed fires after every save, even when a file write failed, because WriteWordFile
        // only logs its errors.
        Changed?.Invoke();
    }

    static void WriteWordFile(string file, string[] words)
    {
        try
        {
            // Errors are logged and swallowed, so one unwritable file does not stop the remaining
            // lists or the settings save.
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllLines(file, words);
        }
        catch (Exception e) { Log.Write($"исключения: {Path.GetFileName(file)} не записан — {e.Message}"); }
    }
}
