/*
 * Hold-to-talk dictation (IVoiceService), which the Engine's voice hotkeys reach. Begin arms a
 * short press delay, so a tap ends before anything is recorded; past it the microphone (VoiceMicUid
 * or the default) records through WASAPI, the start cue plays, and the status says "listening".
 * End stops the recording and hands it, downmixed and resampled to 16 kHz mono, to SpeechEngine on
 * a background chain, so phrases are recognised and typed in order; Cancel drops it. The language
 * is taken at the press: the fixed VoiceLanguage, or the keyboard layout's language (1.0.19). The
 * text is fitted to what precedes the cursor (1.0.20), typed through the Engine's Windows host and
 * kept in VoiceHistory. With the warm window on, the microphone stays open for VoiceWarmSeconds
 * after a phrase, so the next one starts at once.
 */
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// Диктовка: запись с микрофона, распознавание и вставка текста в позицию курсора.
public sealed class VoiceController : IVoiceService
{
    public static readonly VoiceController Shared = new();

    /// <summary>How long the hotkey must be held before recording starts; a shorter tap records nothing.</summary>
    private const int PressDelayMs = 250;

    /// <summary>The Engine's Windows host: types the text, reads the context, plays the cue, shows banners. Set by App.</summary>
    public IEngineHost? Host { get; set; }

    /// <summary>
    /// Where the recognised text is typed: the keyboard hook's worker (KeyboardHook.Post), so it
    /// lands in order with the keys the Engine handles. Null types on the recognition thread.
    /// </summary>
    public Action<Action>? Post { get; set; }

    /// <summary>The "open settings" button of the "a model is needed" banner. Set by App.</summary>
    public Action? OpenSettings { get; set; }

    /// <summary>
    /// voice.listening while recording, voice.recognizing while recognising, null when idle. Raised
    /// under the controller's lock, on the hook's worker or a pool thread: a handler must not wait
    /// for the UI thread (Dispatcher.BeginInvoke, not Invoke).
    /// </summary>
    public event Action<string?>? StatusChanged;

    public string? Status { get; private set; }

    private readonly object _gate = new();
    private WasapiCapture? _capture;
    private string _captureMic = "";
    private WaveFormat? _format;
    /// <summary>Raw device bytes of the phrase being recorded; null while not recording.</summary>
    private MemoryStream? _phrase;
    private string _language = "auto";
    private bool _armed;
    private volatile bool _recording;
    /// <summary>Numbers presses and warm windows, so a stale delay or warm timer does nothing.</summary>
    private int _press, _warm;
    private int _busy;
    /// <summary>Phrases are recognised and typed one after another, in the order spoken.</summary>
    private Task _chain = Task.CompletedTask;

    private VoiceController() { }

    public bool IsRecording => _recording;

    public bool IsActive => _recording || _armed || Volatile.Read(ref _busy) > 0;

    public void Begin()
    {
        lock (_gate)
        {
            if (_recording || _armed) return;
            _armed = true;
            _language = PhraseLanguage(LayoutLanguageId());
            int press = ++_press;
            _ = Task.Delay(PressDelayMs).ContinueWith(_ => Start(press));
        }
    }

    private void Start(int press)
    {
        var s = AppSettings.Shared;
        bool noModel = !ModelCatalog.AnyInstalled();
        lock (_gate)
        {
            if (press != _press || !_armed) return;
            _armed = false;
            if (!noModel)
            {
                try { OpenMicrophone(s.VoiceMicUid); }
                catch (Exception ex)
                {
                    Log.Write($"диктовка: микрофон не открылся: {ex.Message}");
                    CloseMicrophone();
                    return;
                }
                _warm++;
                _phrase = new MemoryStream();
                _recording = true;
                SetStatus(L10n.T("voice.listening"));
            }
        }
        if (noModel)
        {
            // Banner.Show waits for the UI thread, so it is shown outside the lock.
            Host?.ShowBanner(L10n.T("voice.needModelTitle"), L10n.T("voice.needModelBody"),
                L10n.T("voice.needModelOpen"), OpenSettings);
            return;
        }
        if (s.VoiceSoundEnabled) Host?.PlaySound(Sounds.TyrypyryName, s.VoiceSoundVolume, CueSynth.StartData);
        // The model loads while the user speaks, not after.
        string language = _language;
        _ = Task.Run(() => SpeechEngine.Shared.LoadIfNeeded(language));
    }

    public void End()
    {
        lock (_gate)
        {
            if (_armed) { _armed = false; return; }   // a tap
            if (!_recording) return;
            _recording = false;
            byte[] raw = _phrase!.ToArray();
            WaveFormat format = _format!;
            string language = _language;
            _phrase = null;
            WarmOrClose();
            _busy++;
            SetStatus(L10n.T("voice.recognizing"));
            _chain = _chain.ContinueWith(_ =>
            {
                try { Finish(To16kMono(raw, format), language); }
                catch (Exception ex) { Log.Write($"диктовка: ошибка: {ex.Message}"); }
                finally
                {
                    lock (_gate)
                        if (--_busy == 0 && !_recording) SetStatus(null);
                }
            }, TaskScheduler.Default);
        }
    }

    public void Cancel()
    {
        lock (_gate)
        {
            _armed = false;
            if (!_recording) return;
            _recording = false;
            _phrase = null;
            WarmOrClose();
            if (_busy == 0) SetStatus(null);
        }
        Log.Write("диктовка отменена");
    }

    /// <summary>Loads the models the languages are assigned to, in the background.</summary>
    public void Preload() => Task.Run(() =>
    {
        try { SpeechEngine.Shared.PreloadAssigned(); }
        catch (Exception ex) { Log.Write($"распознавание: предзагрузка не удалась: {ex.Message}"); }
    });

    /// <summary>Recognises a phrase, fits it to the text before the cursor, types it and keeps it in the history.</summary>
    internal void Finish(float[] samples, string language)
    {
        string text = SpeechEngine.Shared.Transcribe(samples, language);
        Log.Write($"диктовка: {samples.Length / (double)GigaAmRecognizer.SampleRate:F1} с, язык {language}, {text.Length} симв.");
        if (text.Length == 0) return;
        void Type()
        {
            if (Host is not { } host) return;
            host.Type(Fit(text, host.TextBeforeCursor()));
        }
        if (Post is { } post) post(Type); else Type();
        if (AppSettings.Shared.VoiceHistoryEnabled) VoiceHistory.Shared.Add(text);
    }

    // ---- язык ---------------------------------------------------------

    /// <summary>
    /// The phrase language: VoiceLanguage when the language is independent of the layout,
    /// otherwise the language of the layout at the press (1.0.19).
    /// </summary>
    internal static string PhraseLanguage(int layoutLanguageId)
    {
        var s = AppSettings.Shared;
        return s.VoiceLanguageIndependent ? s.VoiceLanguage : LanguageOfLayout(layoutLanguageId);
    }

    /// <summary>By the primary language of a LANGID: Russian, English, Spanish, Portuguese; anything else "auto".</summary>
    internal static string LanguageOfLayout(int languageId) => (languageId & 0x3FF) switch
    {
        0x19 => "ru",
        0x09 => "en",
        0x0A => "es",
        0x16 => "pt",
        _ => "auto"
    };

    /// <summary>The LANGID of the foreground window's layout; 0 outside Windows.</summary>
    private static int LayoutLanguageId() => (int)((long)LayoutManager.ForegroundLayout() & 0xFFFF);

    // ---- текст ---------------------------------------------------------

    /// <summary>
    /// Fits the phrase to the text before the cursor (1.0.20): at the start of the field or after
    /// . ! ? … the first letter is raised, after anything else it is lowered, unless the first word
    /// is an abbreviation (USB, ПТСР); a space goes in when the cursor is flush against a word or
    /// a mark. Unknown context (null) leaves the phrase as recognised.
    /// </summary>
    internal static string Fit(string text, string? before)
    {
        if (before == null || text.Length == 0) return text;
        string head = before.TrimEnd();
        bool sentenceStart = head.Length == 0 || head[^1] is '.' or '!' or '?' or '…';
        string word = new(text.TakeWhile(char.IsLetter).ToArray());
        bool abbreviation = word.Length > 1 && word.All(char.IsUpper);
        if (!abbreviation && char.IsLetter(text[0]))
            text = (sentenceStart ? char.ToUpper(text[0]) : char.ToLower(text[0])) + text[1..];
        return before.Length > 0 && !char.IsWhiteSpace(before[^1]) ? " " + text : text;
    }

    // ---- микрофон -------------------------------------------------------

    private void OpenMicrophone(string micId)
    {
        if (_capture != null && _captureMic == micId) return;   // still warm
        CloseMicrophone();
        var device = AudioDevices.InputById(micId);
        var capture = device != null ? new WasapiCapture(device, true, 50) : new WasapiCapture();
        capture.DataAvailable += (_, e) =>
        {
            lock (_gate) _phrase?.Write(e.Buffer, 0, e.BytesRecorded);
        };
        capture.RecordingStopped += (_, e) =>
        {
            if (e.Exception == null) return;
            // The device is gone (unplugged): the next phrase opens the microphone anew.
            Log.Write($"диктовка: запись оборвалась: {e.Exception.Message}");
            lock (_gate) if (_capture == capture) _capture = null;
        };
        _format = capture.WaveFormat;
        _capture = capture;
        _captureMic = micId;
        capture.StartRecording();
    }

    /// <summary>Called under the lock once a phrase ends: keeps the microphone open for the warm window, or closes it.</summary>
    private void WarmOrClose()
    {
        var s = AppSettings.Shared;
        if (!s.VoiceWarmWindow) { CloseMicrophone(); return; }
        int warm = ++_warm;
        _ = Task.Delay(TimeSpan.FromSeconds(s.VoiceWarmSeconds)).ContinueWith(_ =>
        {
            lock (_gate)
                if (warm == _warm && !_recording) CloseMicrophone();
        });
    }

    /// <summary>
    /// Called under the lock. Dispose waits for the capture thread, which may be waiting for this
    /// lock in DataAvailable, so the closing runs outside it.
    /// </summary>
    private void CloseMicrophone()
    {
        var capture = _capture;
        _capture = null;
        if (capture == null) return;
        Task.Run(() =>
        {
            try { capture.StopRecording(); capture.Dispose(); }
            catch (Exception ex) { Log.Write($"диктовка: микрофон не закрылся: {ex.Message}"); }
        });
    }

    /// <summary>Device bytes (PCM or float, any channels and rate) → 16 kHz mono float samples.</summary>
    internal static float[] To16kMono(byte[] raw, WaveFormat format)
    {
        if (format is WaveFormatExtensible ext) format = ext.ToStandardWaveFormat();
        var source = new RawSourceWaveStream(raw, 0, raw.Length - raw.Length % format.BlockAlign, format).ToSampleProvider();
        int channels = format.Channels;
        var mono = new List<float>(raw.Length / format.BlockAlign);
        var buffer = new float[channels * 4096];
        int n;
        while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
            for (int i = 0; i + channels <= n; i += channels)
            {
                float sum = 0;
                for (int c = 0; c < channels; c++) sum += buffer[i + c];
                mono.Add(sum / channels);
            }
        if (format.SampleRate == GigaAmRecognizer.SampleRate) return mono.ToArray();

        var monoBytes = MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(mono)).ToArray();
        var resampler = new WdlResamplingSampleProvider(new RawSourceWaveStream(monoBytes, 0, monoBytes.Length,
            WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, 1)).ToSampleProvider(), GigaAmRecognizer.SampleRate);
        var result = new List<float>((int)((long)mono.Count * GigaAmRecognizer.SampleRate / format.SampleRate) + 1024);
        var chunk = new float[4096];
        while ((n = resampler.Read(chunk, 0, chunk.Length)) > 0) result.AddRange(chunk.AsSpan(0, n));
        return result.ToArray();
    }

    private void SetStatus(string? status)
    {
        Status = status;
        StatusChanged?.Invoke(status);
    }
}
