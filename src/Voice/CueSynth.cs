/*
 * The program's own sound cues, synthesised in code once and kept as 16-bit mono WAV bytes for
 * Sounds.Play: the switch boop, the translation cue, the dictation start cue and the meow of the
 * About page. Every cue ends with its last 10 ms faded to zero and carries silence on both sides,
 * so neither a cut wave nor the driver's open/close pop is heard (1.0.20). VersionTap counts
 * quick clicks on the version label and says when the meow is due.
 */
namespace Tyrypyry.Voice;

/// Собственные звуки программы, синтезированные в коде.
public static class CueSynth
{
    private const int Rate = 44100;
    private const double FadeSeconds = 0.010;
    private const double LeadSilence = 0.030;
    private const double TailSilence = 0.060;

    /// <summary>Переключение раскладки: короткий мягкий «буп» с быстрым спадом.</summary>
    public static readonly byte[] BoopData = Wav(Tone(0.09, t =>
        Math.Sin(2 * Math.PI * (660 + 220 * Math.Exp(-t * 60)) * t) * Math.Exp(-t * 28) * 0.6));

    /// <summary>Перевод: две ноты вверх (ми — ля).</summary>
    public static readonly byte[] TranslateData = Wav(Concat(
        Tone(0.07, t => Math.Sin(2 * Math.PI * 659.3 * t) * Math.Exp(-t * 25) * 0.5),
        Tone(0.11, t => Math.Sin(2 * Math.PI * 880 * t) * Math.Exp(-t * 18) * 0.5)));

    /// <summary>Начало диктовки: восходящий мягкий тон 520 → 780 Гц.</summary>
    public static readonly byte[] StartData = Wav(Glide(0.14, t => 520 + 260 * t / 0.14,
        (phase, t) => Math.Sin(phase) * Math.Min(1, t / 0.01) * 0.5));

    /// <summary>«Мяу» для About: тон с гармониками, 450 → 800 Гц за 0,15 с и вниз до 500.</summary>
    public static readonly byte[] MeowData = Wav(Glide(0.45,
        t => t < 0.15 ? 450 + 350 * t / 0.15 : 800 - 300 * (t - 0.15) / 0.30,
        (phase, t) => (Math.Sin(phase) + 0.35 * Math.Sin(2 * phase) + 0.15 * Math.Sin(3 * phase))
                      * Math.Min(1, t / 0.03) * 0.4));

    private static readonly object TapGate = new();
    private static DateTime _lastTap = DateTime.MinValue;
    private static int _taps;

    /// <summary>
    /// Counts a click on the version label: five clicks, each within 1.5 s of the previous one,
    /// make the meow due (true), and the count starts over.
    /// </summary>
    public static bool VersionTap()
    {
        lock (TapGate)
        {
            var now = DateTime.UtcNow;
            _taps = now - _lastTap < TimeSpan.FromSeconds(1.5) ? _taps + 1 : 1;
            _lastTap = now;
            if (_taps < 5) return false;
            _taps = 0;
            return true;
        }
    }

    private static float[] Tone(double seconds, Func<double, double> wave)
    {
        var samples = new float[(int)(seconds * Rate)];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = (float)wave((double)i / Rate);
        return samples;
    }

    /// <summary>
    /// A tone whose frequency follows <paramref name="frequency"/>(t); the phase is summed sample
    /// by sample so the glide stays continuous, and <paramref name="shape"/>(phase, t) gives the
    /// sample.
    /// </summary>
    private static float[] Glide(double seconds, Func<double, double> frequency, Func<double, double, double> shape)
    {
        var samples = new float[(int)(seconds * Rate)];
        double phase = 0;
        for (int i = 0; i < samples.Length; i++)
        {
            double t = (double)i / Rate;
            samples[i] = (float)shape(phase, t);
            phase += 2 * Math.PI * frequency(t) / Rate;
        }
        return samples;
    }

    private static float[] Concat(float[] a, float[] b) => [.. a, .. b];

    /// <summary>
    /// Fades the last 10 ms linearly to zero, pads silence before and after, and wraps the samples
    /// as a 16-bit PCM mono WAV file.
    /// </summary>
    private static byte[] Wav(float[] sound)
    {
        int fade = (int)(FadeSeconds * Rate);
        for (int i = 0; i < fade && i < sound.Length; i++)
            sound[sound.Length - 1 - i] *= (float)i / fade;
        int lead = (int)(LeadSilence * Rate), tail = (int)(TailSilence * Rate);
        int count = lead + sound.Length + tail;

        using var ms = new MemoryStream(44 + count * 2);
        using var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + count * 2); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(Rate); w.Write(Rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(count * 2);
        for (int i = 0; i < count; i++)
        {
            int j = i - lead;
            float v = j >= 0 && j < sound.Length ? sound[j] : 0f;
            w.Write((short)Math.Round(Math.Clamp(v, -1f, 1f) * short.MaxValue));
        }
        w.Flush();
        return ms.ToArray();
    }
}
