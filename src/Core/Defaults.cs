/*
 * The key/value store behind AppSettings (UserDefaults-like): one JSON object kept as
 * settings.json in the data folder. Save writes a temporary file, flushes it to disk and only then
 * moves it over the old file, keeping the previous version as settings.json.bak; when the main
 * file cannot be read, the .bak is read instead (1.0.23).
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Tyrypyry.Core;

/// <summary>
/// Reads and writes at run time all go to the in-memory JsonObject; the disk is touched only in the
/// constructor and in Save, so values set with Set reach the file only when Save is called
/// afterwards.
/// </summary>
public sealed class Defaults
{
    private readonly string _path;
    private readonly object _gate = new();
    private readonly JsonObject _values;

    public Defaults(string path)
    {
        _path = path;
        // The sources are tried in order: the main file, then the copy that File.Replace left as
        // .bak, then an empty object. A file that parses but holds a JSON array or a bare value
        // also counts as unreadable, because Load's cast gives null.
        _values = Load(path) ?? Load(path + ".bak") ?? new JsonObject();
    }

    private static JsonObject? Load(string path)
    {
        try
        {
            if (!File.Exists(path)) return null;
            return JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
        }
        catch (Exception ex)
        {
            Log.Write($"настройки: {Path.GetFileName(path)} не прочитан — {ex.Message}");
            // Returning null instead of throwing lets the constructor go on to the next source.
            return null;
        }
    }

    /// <summary>
    /// Each read gets a deep copy taken under the lock, so the getters can inspect the node after
    /// the lock is released even if another thread puts a new value under the key.
    /// </summary>
    private JsonNode? Node(string key) { lock (_gate) return _values[key]?.DeepClone(); }

    public bool Has(string key) { lock (_gate) return _values.ContainsKey(key); }

    /// <summary>
    /// A value of another JSON kind gives the fallback. For example, the string "true" is not a
    /// bool, and 3.5 is not an int.
    /// </summary>
    public bool GetBool(string key, bool fallback) =>
        Node(key) is JsonValue v && v.TryGetValue(out bool b) ? b : fallback;

    public int GetInt(string key, int fallback) =>
        Node(key) is JsonValue v && v.TryGetValue(out int i) ? i : fallback;

    public double GetDouble(string key, double fallback) =>
        Node(key) is JsonValue v && v.TryGetValue(out double d) ? d : fallback;

    public string GetString(string key, string fallback) =>
        Node(key) is JsonValue v && v.TryGetValue(out string? s) ? s : fallback;

    /// <summary>
    /// A null element becomes an empty string, and a missing key or a non-array value gives an
    /// empty array.
    /// </summary>
    public string[] GetStringArray(string key) =>
        Node(key) is JsonArray a ? a.Select(n => n?.GetValue<string>() ?? "").ToArray() : [];

    public Dictionary<string, string> GetStringDict(string key) =>
        Node(key) is JsonObject o
            ? o.ToDictionary(p => p.Key, p => p.Value?.GetValue<string>() ?? "")
            : new Dictionary<string, string>();

    public void Set(string key, bool value) => Put(key, JsonValue.Create(value));
    public void Set(string key, int value) => Put(key, JsonValue.Create(value));
    public void Set(string key, double value) => Put(key, JsonValue.Create(value));
    public void Set(string key, string value) => Put(key, JsonValue.Create(value));
    public void Set(string key, IEnumerable<string> value) =>
        Put(key, new JsonArray(value.Select(s => (JsonNode?)JsonValue.Create(s)).ToArray()));
    public void Set(string key, Dictionary<string, string> value) =>
        Put(key, new JsonObject(value.Select(p => KeyValuePair.Create(p.Key, (JsonNode?)JsonValue.Create(p.Value)))));

    /// <summary>
    /// Put replaces the whole node. A null node is stored as JSON null, so Has still reports the
    /// key.
    /// </summary>
    private void Put(string key, JsonNode? node) { lock (_gate) _values[key] = node; }

    /// <summary>Writes the store to disk atomically; a failed write is logged and the old file stays.</summary>
    public void Save()
    {
        string json;
        // The snapshot is serialised under _gate so it is consistent, and the file I/O below runs
        // outside _gate so readers and writers of values are not held up by the disk.
        lock (_gate) json = _values.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
        lock (_path)
        {
            try
            {
                var tmp = _path + ".tmp";
                using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                using (var w = new StreamWriter(fs))
                {
                    w.Write(json);
                    w.Flush();
                    // Flushing to the device before the swap means the file moved into place below
                    // is already complete on disk.
                    fs.Flush(flushToDisk: true);
                }
                // On the first save there is no old file to back up, so a plain move puts the
                // temporary file in place.
                if (File.Exists(_path)) File.Replace(tmp, _path, _path + ".bak");
                else File.Move(tmp, _path);
            }
            catch (Exception ex) { Log.Write($"настройки не сохранены: {ex.Message}"); }
        }
    }
}
