/*
 * The dictation history: each recognised phrase with its time, kept in the data folder encrypted
 * (AES-GCM), so the file holds no plain text (voice.historySub). The key is a random one in a file
 * beside it, on Windows sealed to the user account with DPAPI. Entries older than
 * VoiceHistoryMinutes are dropped on every change and by ApplyRetention; 0 keeps them all.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// История диктовок: зашифрованный файл в папке данных, только на этом компьютере.
public sealed class VoiceHistory
{
    public static readonly VoiceHistory Shared = new(Path.Combine(AppSettings.DataDir, "voice-history.bin"));

    public sealed record Entry(DateTime Time, string Text);

    /// <summary>Raised after any change, on the thread that made it (the history window refreshes).</summary>
    public event Action? Changed;

    private readonly string _path;
    private readonly object _gate = new();
    private List<Entry>? _entries;

    internal VoiceHistory(string path) => _path = path;

    /// <summary>The entries, newest first.</summary>
    public IReadOnlyList<Entry> Entries()
    {
        lock (_gate) return Load().OrderByDescending(e => e.Time).ToList();
    }

    public void Add(string text) => Add(DateTime.Now, text);

    internal void Add(DateTime time, string text) => Change(list => list.Add(new Entry(time, text)));

    public void Delete(Entry entry) => Change(list => list.Remove(entry));

    public void Clear() => Change(list => list.Clear());

    /// <summary>Drops the entries older than VoiceHistoryMinutes (0 — keeps all).</summary>
    public void ApplyRetention() => Change(_ => { });

    private void Change(Action<List<Entry>> change)
    {
        lock (_gate)
        {
            var list = Load();
            change(list);
            int minutes = AppSettings.Shared.VoiceHistoryMinutes;
            if (minutes > 0) list.RemoveAll(e => e.Time < DateTime.Now.AddMinutes(-minutes));
            Save(list);
        }
        Changed?.Invoke();
    }

    private List<Entry> Load()
    {
        if (_entries != null) return _entries;
        _entries = [];
        try
        {
            if (File.Exists(_path))
            {
                var data = File.ReadAllBytes(_path);
                // nonce (12) | tag (16) | ciphertext
                var plain = new byte[data.Length - 28];
                using var aes = new AesGcm(Key(), 16);
                aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
                _entries = JsonSerializer.Deserialize<List<Entry>>(plain) ?? [];
            }
        }
        catch (Exception ex) { Log.Write($"история диктовок не прочитана: {ex.Message}"); }
        return _entries;
    }

    private void Save(List<Entry> list)
    {
        try
        {
            var plain = JsonSerializer.SerializeToUtf8Bytes(list);
            var data = new byte[28 + plain.Length];
            RandomNumberGenerator.Fill(data.AsSpan(0, 12));
            using var aes = new AesGcm(Key(), 16);
            aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(28), data.AsSpan(12, 16));
            var tmp = _path + ".tmp";
            File.WriteAllBytes(tmp, data);
            File.Move(tmp, _path, true);
        }
        catch (Exception ex) { Log.Write($"история диктовок не сохранена: {ex.Message}"); }
    }

    private byte[]? _key;

    /// <summary>The 256-bit key from voice-history.key, made on first use; sealed with DPAPI on Windows.</summary>
    private byte[] Key()
    {
        if (_key != null) return _key;
        var path = Path.ChangeExtension(_path, ".key");
        if (File.Exists(path)) return _key = Unseal(File.ReadAllBytes(path));
        var key = RandomNumberGenerator.GetBytes(32);
        File.WriteAllBytes(path, Seal(key));
        return _key = key;
    }

    private static byte[] Seal(byte[] data) => OperatingSystem.IsWindows() ? Dpapi(data, true) : data;
    private static byte[] Unseal(byte[] data) => OperatingSystem.IsWindows() ? Dpapi(data, false) : data;

    /// <summary>CryptProtectData / CryptUnprotectData for the current user, without any UI (flag 1).</summary>
    private static byte[] Dpapi(byte[] data, bool protect)
    {
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            var input = new Win32.Blob { Size = data.Length, Data = handle.AddrOfPinnedObject() };
            bool ok = protect
                ? Win32.CryptProtectData(ref input, null, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 1, out var output)
                : Win32.CryptUnprotectData(ref input, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 1, out output);
            if (!ok) throw new CryptographicException(Marshal.GetLastWin32Error());
            var result = new byte[output.Size];
            Marshal.Copy(output.Data, result, 0, output.Size);
            Marshal.FreeHGlobal(output.Data);   // LocalFree
            return result;
        }
        finally { handle.Free(); }
    }
}
