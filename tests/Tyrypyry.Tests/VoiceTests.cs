/*
 * Tests dictation from model files to typed text. Install writes tiny GigaAM-shaped files, and
 * then SpeechEngine or VoiceController turns tones into words. Other tests cover fitting text to
 * the cursor, the voice hotkey, microphone resampling, encrypted history, checked downloads and
 * sound cues. Dispose runs after each test, unloading the engine and deleting every catalog model.
 * Tests that change AppSettings.Shared or VoiceController.Shared set the values back at their end.
 */
using System.IO.Compression;
using System.Text;
using NAudio.Wave;
using Tyrypyry.Core;
using Tyrypyry.Voice;

namespace Tyrypyry.Tests;

/// <summary>
/// Dictation on tiny GigaAM-shaped models: the mel front end sums the power of an 8-sample
/// window, the encoder passes it on, and the decoder emits one token per chunk by its loudest
/// frame — silence none, a quiet tone token 1, a loud tone token 2. Each test leaves no model behind.
/// </summary>
public class VoiceTests : IDisposable
{
    /// <summary>
    /// Unload comes before the deletes, so the engine holds no model whose files are being removed.
    /// </summary>
    public void Dispose()
    {
        SpeechEngine.Shared.Unload();
        foreach (var m in ModelCatalog.All) ModelDownloader.Delete(m);
    }

    /// <summary>
    /// Both tones last one second and differ only in amplitude, which is what the advance model's
    /// two thresholds tell apart.
    /// </summary>
    private static readonly float[] Quiet = Tone(1, 0.05f), Loud = Tone(1, 0.8f);

    /// <summary>
    /// The sample count is seconds times GigaAmRecognizer.SampleRate, and sin(0.4·i) gives a steady
    /// tone whose peak is the amplitude.
    /// </summary>
    private static float[] Tone(double seconds, float amplitude) =>
        Enumerable.Range(0, (int)(seconds * GigaAmRecognizer.SampleRate)).Select(i => amplitude * MathF.Sin(i * 0.4f)).ToArray();

    /// <summary>Puts the model's four files in its folder; pieces 1 and 2 are the quiet and loud words.</summary>
    private static void Install(SpeechModel m, string quietWord, string loudWord)
    {
        Directory.CreateDirectory(m.Dir);
        var p = m.FilePrefix;
        File.WriteAllBytes(m.FilePath(p + "_encoder.int8.onnx"), OnnxWriter.Model(
            [new("Identity", ["x"], ["enc"]), new("Identity", ["len"], ["enc_len"])],
            [new("x", OnnxWriter.Float, "1", "1", "n"), new("len", OnnxWriter.Int64, "1")],
            [new("enc_len", OnnxWriter.Int64, "1"), new("enc", OnnxWriter.Float, "1", "1", "n")]));
        // Advance takes the maximum of enc, and each Greater adds one when that maximum is above
        // its threshold. Above 0 gives id 2, between −10 and 0 gives id 1, and −10 or below gives
        // id 0, the <unk> piece.
        File.WriteAllBytes(m.FilePath(p + "_advance.onnx"), OnnxWriter.Model(
            [new("ReduceMax", ["enc"], ["m"]), new("Greater", ["m", "t1"], ["g1"]), new("Greater", ["m", "t2"], ["g2"]),
             new("Cast", ["g1"], ["c1"], ("to", OnnxWriter.Int64)), new("Cast", ["g2"], ["c2"], ("to", OnnxWriter.Int64)), new("Add", ["c1", "c2"], ["ids"])],
            [new("enc", OnnxWriter.Float, "1", "1", "n"), new("enc_len", OnnxWriter.Int64, "1")],
            [new("ids", OnnxWriter.Int64, "1", "1", "1")],
            [OnnxWriter.Tensor.Of("t1", [1], -10f), OnnxWriter.Tensor.Of("t2", [1], 0f)]));
        // The tokenizer file holds one piece per entry in SentencePiece's protobuf layout. Types 2
        // and 1 are its unknown and normal piece types.
        var vocab = new MemoryStream();
        foreach (var (piece, type) in new[] { ("<unk>", 2), ("▁" + quietWord, 1), ("▁" + loudWord, 1) })
        {
            var text = Encoding.UTF8.GetBytes(piece);
            // 0x0A opens field 1, a length-delimited piece message of text.Length + 4 bytes.
            // Inside it, 0x0A carries the text and 0x18 carries field 3, the type. Each length is
            // written as one byte, which holds only while the piece is under 124 bytes.
            vocab.Write([0x0A, (byte)(text.Length + 4), 0x0A, (byte)text.Length, .. text, 0x18, (byte)type]);
        }
        File.WriteAllBytes(m.FilePath(p + "_e2e_tokenizer.model"), vocab.ToArray());
        // The mel file is a zip of .npy arrays: an 8-sample window and a 5×1 filterbank, both
        // filled with float 1.
        using var zip = ZipFile.Open(m.FilePath(p + "_mel.npz"), ZipArchiveMode.Create);
        foreach (var (name, shape, count) in new[] { ("window", "(8,)", 8), ("filterbank", "(5, 1)", 5) })
        {
            using var s = zip.CreateEntry(name + ".npy").Open();
            var header = Encoding.ASCII.GetBytes($"{{'descr': '<f4', 'fortran_order': False, 'shape': {shape}, }}\n");
            // This is an NPY version 1.0 header: the 0x93 byte and NUMPY, the version bytes 1 and
            // 0, a little-endian two-byte header length, then the dict text. The float32 data
            // follows the header.
            s.Write([0x93, .. "NUMPY"u8, 1, 0, (byte)header.Length, 0, .. header]);
            for (int i = 0; i < count; i++) s.Write(BitConverter.GetBytes(1f));
        }
    }

    /// <summary>
    /// Each model gets its own words, so the output shows which model ran: Да and нет for GigaAmV4,
    /// Hola and adiós for the multilingual one.
    /// </summary>
    private static void InstallBoth()
    {
        Install(ModelCatalog.GigaAmV4, "Да", "нет");
        Install(ModelCatalog.GigaAmMulti, "Hola", "adiós");
    }

    [Fact]
    public void GigaAm_RecognisesAndJoinsARecordingSplitPast28Seconds()
    {
        InstallBoth();
        // One second of quiet tone gives id 1, the quiet word of GigaAmV4.
        Assert.Equal("Да", SpeechEngine.Shared.Transcribe(Quiet, "ru"));
        // 30 s: quiet tone, silence from 10 s, a loud second at the end. Unsplit, the loud frame
        // would win alone; split in the silence, each part gives its own word.
        float[] longOne = [.. Tone(10, 0.05f), .. new float[19 * GigaAmRecognizer.SampleRate], .. Loud];
        Assert.Equal("Да нет", SpeechEngine.Shared.Transcribe(longOne, "ru"));
    }

    [Theory]
    [InlineData(false, "auto", 0x0419, "Итак,", "Итак, да")]       // Russian layout → v4, continues the sentence
    [InlineData(false, "auto", 0x0C0A, "", "Hola")]                // Spanish layout → Multilingual
    [InlineData(false, "ru", 0x0422, "x", "x да")]                  // Ukrainian → auto → the default model
    [InlineData(true, "es", 0x0419, "", "Hola")]                   // independent of the layout
    public void Dictation_PicksTheLanguageAndTypesFittedText(bool independent, string fixedLanguage, int layout,
        string before, string expected)
    {
        InstallBoth();
        var s = AppSettings.Shared;
        (s.VoiceLanguageIndependent, s.VoiceLanguage) = (independent, fixedLanguage);
        var host = new FakeHost();
        host.Text.Append(before);
        var voice = VoiceController.Shared;
        voice.Host = host;
        // PhraseLanguage turns the layout id into a phrase language. The asserts check that Finish
        // types the fitted text after the existing text and records the phrase first in the
        // history.
        voice.Finish(Quiet, VoiceController.PhraseLanguage(layout));
        Assert.Equal(expected, host.Text.ToString());
        // The history entry is compared without the joining space and ignoring case, because Fit
        // may change the case of the first letter.
        Assert.Equal(expected[before.Length..].Trim(), VoiceHistory.Shared.Entries()[0].Text, ignoreCase: true);
        (s.VoiceLanguageIndependent, s.VoiceLanguage, voice.Host) = (false, "auto", null);
    }

    /// <summary>
    /// Fit capitalises at the start of text and after a sentence end. After a comma or colon with
    /// no space, it prepends a space and lowers the first letter, but leaves USB as it is. After a
    /// newline that follows a dash, it lowers without a space. With null before, the text is
    /// returned unchanged.
    /// </summary>
    [Theory]
    [InlineData("", "привет мир", "Привет мир")]
    [InlineData("Ну,", "Привет", " привет")]
    [InlineData("Готово! ", "ещё", "Ещё")]
    [InlineData("слово:", "USB работает", " USB работает")]
    [InlineData("Текст —\n", "Дальше", "дальше")]
    [InlineData(null, "как есть", "как есть")]
    public void Fit_FollowsWhatPrecedesTheCursor(string? before, string text, string expected) =>
        Assert.Equal(expected, VoiceController.Fit(text, before));

    [Fact]
    public void Hotkey_SwallowsTheVoiceKeyUpOnlyAfterItsDown()
    {
        var s = AppSettings.Shared;
        (s.VoiceEnabled, s.VoiceHotkeyMode, s.VoiceHotkeyKeyCode, s.VoiceHotkeyModifiers) = (true, "key", Vk.OEM_3, ModMask.Ctrl);
        using var hook = new KeyboardHook(new Engine(new FakeHost()));
        // Process is private, so the test calls it by reflection with a key code, 0u and the up
        // flag. The bool it returns is true when the key is swallowed.
        var process = typeof(KeyboardHook).GetMethod("Process", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        bool Key(int vk, bool up) => (bool)process.Invoke(hook, [vk, 0u, up])!;
        Assert.False(Key(Vk.OEM_3, true));     // ` typed alone went through, so its release does too
        Key(Vk.LCONTROL, false);
        Assert.True(Key(Vk.OEM_3, false));     // Ctrl+` starts dictation
        Assert.True(Key(Vk.OEM_3, true));
        Key(Vk.LCONTROL, true);
        (s.VoiceHotkeyMode, s.VoiceHotkeyKeyCode, s.VoiceHotkeyModifiers) = ("modkey", Vk.RMENU, ModMask.Alt);
    }

    [Fact]
    public void Microphone_48kStereoBecomes16kMono()
    {
        var pcm = new byte[48000 * 4];   // 1 s of 16-bit stereo, left 0.5 and right 0
        for (int i = 0; i < pcm.Length; i += 4) BitConverter.TryWriteBytes(pcm.AsSpan(i), (short)16384);
        // Only the left channel is set, to 16384/32768 = 0.5, so a mono sample near 0.25 means the
        // channels are averaged. Going from 48 kHz to 16 kHz leaves a third of the 48000 frames,
        // 16000, and the range down to 15900 allows for the resampler's edges.
        var mono = VoiceController.To16kMono(pcm, new WaveFormat(48000, 16, 2));
        Assert.InRange(mono.Length, 15900, 16000);
        Assert.InRange(mono[8000], 0.24f, 0.26f);
    }

    /// <summary>
    /// With retention 0, both entries are kept, including one dated two hours back. At 60 minutes,
    /// ApplyRetention drops that old entry.
    /// </summary>
    [Fact]
    public void History_KeepsOnlyWhatRetentionAllows_Encrypted()
    {
        var s = AppSettings.Shared;
        var history = VoiceHistory.Shared;
        history.Clear();
        s.VoiceHistoryMinutes = 0;
        history.Add(DateTime.Now.AddHours(-2), "старая фраза");
        history.Add("секретная фраза");
        Assert.Equal(2, history.Entries().Count);
        s.VoiceHistoryMinutes = 60;
        history.ApplyRetention();
        var file = Path.Combine(AppSettings.DataDir, "voice-history.bin");
        // A fresh VoiceHistory read from the same file shows the change was saved. The byte
        // searches below show that neither the phrase nor the field name Text appear in the file
        // in plain form.
        Assert.Equal(["секретная фраза"], new VoiceHistory(file).Entries().Select(e => e.Text));
        var bytes = File.ReadAllBytes(file);
        Assert.Equal(-1, bytes.AsSpan().IndexOf(Encoding.UTF8.GetBytes("секрет")));
        Assert.Equal(-1, bytes.AsSpan().IndexOf("Text"u8));
        history.Clear();
        s.VoiceHistoryMinutes = 4320;
    }

    [Fact]
    public async Task Download_FromTheHost_RefusesAChecksumMismatch()
    {
        var server = LocalServer.Shared;
        // The path comes from the model's own DownloadUrl, so the server answers exactly what the
        // downloader requests.
        string RemotePath(SpeechModel m, string f) => new Uri(m.DownloadUrl(f)).AbsolutePath;
        var whisper = ModelCatalog.ById("whisper-base")!;
        // Each whisper-base file gets its own name as content, and the download is accepted. Every
        // GigaAmV4 file then gets three fixed bytes, and that download must be refused: not as a
        // cancel, with nothing installed and no .part folder left.
        foreach (var f in whisper.Files) server.Files[RemotePath(whisper, f)] = Encoding.UTF8.GetBytes(f);
        Assert.True(await ModelDownloader.Shared.DownloadAsync(whisper, _ => { }));
        Assert.Equal("base-tokens.txt", File.ReadAllText(whisper.FilePath("base-tokens.txt")));

        var v4 = ModelCatalog.GigaAmV4;
        foreach (var f in v4.Files) server.Files[RemotePath(v4, f)] = [1, 2, 3];
        Assert.False(await ModelDownloader.Shared.DownloadAsync(v4, _ => { }));
        Assert.False(ModelDownloader.Shared.LastCancelled);
        Assert.False(v4.IsInstalled());
        Assert.False(Directory.Exists(v4.Dir + ".part"));
    }

    [Fact]
    public void Cues_FadeOutIntoSilence_AndTheFifthQuickTapMeows()
    {
        foreach (var cue in new[] { CueSynth.BoopData, CueSynth.TranslateData, CueSynth.StartData, CueSynth.MeowData })
        {
            using var reader = new WaveFileReader(new MemoryStream(cue));
            var samples = new float[reader.SampleCount];
            reader.ToSampleProvider().Read(samples, 0, samples.Length);
            // ms is samples per millisecond and turns the bounds below into sample counts; at
            // 48000 Hz it is 48. The first and last non-zero samples mark where each cue's sound
            // begins and ends.
            int ms = reader.WaveFormat.SampleRate / 1000;
            int first = Array.FindIndex(samples, v => v != 0), last = Array.FindLastIndex(samples, v => v != 0);
            Assert.InRange(first, 10 * ms, 100 * ms);                     // silence before
            Assert.InRange(samples.Length - last, 20 * ms, 200 * ms);     // silence after
            Assert.True(samples[(last - ms)..(last + 1)].All(v => Math.Abs(v) < 0.1f));   // faded, not cut
        }
        // The five VersionTap calls run back to back, so they count as quick taps. Only the fifth
        // returns true.
        Assert.Equal([false, false, false, false, true], Enumerable.Range(0, 5).Select(_ => CueSynth.VersionTap()));
    }
}
