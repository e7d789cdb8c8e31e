/*
 * Lists the Windows system sounds and plays either one of them or the program's own WAV bytes.
 * PlayNamed turns a name into bytes and falls back to the own sound; Play decodes the bytes,
 * applies volume and padding, and starts a WasapiOut on the chosen output device. Every playback
 * object stays in a shared list under a lock until its PlaybackStopped handler removes and
 * disposes it.
 */
using System.IO;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// Системные звуки Windows — файлы .wav из папки %WINDIR%\Media, которые показывает
/// «Звуки и устройства аудиоввода» в панели управления.
public static class Sounds
{
    // Собственный звук программы
    public const string TyrypyryName = "tyrypyry";
    private const string LegacyName = "keyboop"; // прежнее имя — звук работает и после обновления

    /// <summary>
    /// Both names count as the program's own sound.
    /// </summary>
    public static bool IsOwnSound(string name) => name is TyrypyryName or LegacyName;

    private static readonly string MediaDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media");

    /// <summary>
    /// Returns file names without their extension, sorted case-insensitively in the current
    /// culture; a missing folder or any enumeration error gives an empty list.
    /// </summary>
    public static List<string> SystemSounds()
    {
        try
        {
            if (!Directory.Exists(MediaDir)) return [];
            return Directory.EnumerateFiles(MediaDir, "*.wav")
                .Select(Path.GetFileNameWithoutExtension)
                .Where(n => !string.IsNullOrEmpty(n))
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
                .ToList()!;
        }
        catch { return []; }
    }

    public static void PlayNamed(string name, double volume, byte[] ownSound)
    {
        if (string.IsNullOrEmpty(name)) return;
        // Only the current name is matched here; the legacy name goes to the Media lookup and, if
        // no file there matches, to the own-sound fallback below.
        if (name == TyrypyryName) { Play(ownSound, volume); return; }
        var path = Path.Combine(MediaDir, name + ".wav");
        if (!File.Exists(path)) { Play(ownSound, volume); return; } // файл исчез — хотя бы свой звук
        try { Play(File.ReadAllBytes(path), volume); }
        catch (Exception ex) { Log.Write($"звук {name}: {ex.Message}"); }
    }

    /// <summary>
    /// Holds each active output, reader and device so they stay referenced while they play and are
    /// disposed only once playback stops.
    /// </summary>
    private static readonly List<IDisposable> Playing = [];
    private static readonly object Gate = new();

    public static void Play(byte[] wav, double volume)
    {
        try
        {
            var reader = new WaveFileReader(new MemoryStream(wav));
            ISampleProvider sp = reader.ToSampleProvider();
            // The volume is clamped, so 1.5 plays at full scale and a negative value plays
            // silence.
            sp = new VolumeSampleProvider(sp) { Volume = (float)Math.Clamp(volume, 0, 1) };
            // 60 мс тишины перед клипом и 120 мс тишины после, чтобы конец не обрывался.
            sp = new OffsetSampleProvider(sp)
            {
                DelayBy = TimeSpan.FromMilliseconds(60),
                LeadOut = TimeSpan.FromMilliseconds(120)
            };
            var device = AudioDevices.OutputById(AppSettings.Shared.SoundDeviceId);
            // A null device falls back to the system default output; both paths use shared mode
            // with 80 ms latency.
            var output = device != null
                ? new WasapiOut(device, AudioClientShareMode.Shared, true, 80)
                : new WasapiOut(AudioClientShareMode.Shared, 80);
            output.Init(sp);
            lock (Gate) { Playing.Add(output); Playing.Add(reader); if (device != null) Playing.Add(device); }
            output.PlaybackStopped += (_, _) =>
            {
                lock (Gate) { Playing.Remove(output); Playing.Remove(reader); if (device != null) Playing.Remove(device); }
                try { output.Dispose(); reader.Dispose(); device?.Dispose(); } catch { }
            };
            output.Play();
        }
        catch (Exception ex)
        {
            // Any failure to decode or to open a device is only logged, so the caller never sees
            // an exception.
            Log.Write($"звук не проигран: {ex.Message}");
        }
    }
}
