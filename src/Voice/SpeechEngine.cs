/*
 * Keeps up to four speech recognizers in memory, keyed by model and, for Whisper, also by
 * language, and runs transcription through them. Transcribe and LoadIfNeeded look the model up in
 * ModelCatalog, and LoadModel returns a cached recognizer or builds a new one, evicting the least
 * recently used. One lock guards both the cache and every decode, so only one chunk is recognized
 * at a time. gigaam-onnx models get a GigaAmRecognizer, and all other engines get a sherpa-onnx
 * offline recognizer built from BuildConfig.
 */
using System.Diagnostics;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// Распознавание речи на sherpa-onnx. В памяти держится до четырёх моделей, распознавание
/// идёт по одному куску за раз.
public sealed class SpeechEngine : IDisposable
{
    public static readonly SpeechEngine Shared = new();

    /// <summary>
    /// UsedAt is the time of the last load or lookup, and eviction removes the entry with the
    /// smallest value.
    /// </summary>
    private sealed record Loaded(ISpeechRecognizer Recognizer, string ModelId, DateTime UsedAt);

    /// Модели держатся в памяти по нескольку: переключение языка не выгружает и не загружает
    /// модель заново. Дольше всех не использованная выгружается первой.
    private const int MaxLoaded = 4;
    private readonly Dictionary<string, Loaded> _loaded = new(StringComparer.Ordinal);
    private readonly object _gate = new();

    private SpeechEngine() { }

    public bool IsLoaded
    {
        get { lock (_gate) return _loaded.Count > 0; }
    }

    /// Ключ загрузки: модель загружается однажды, а Whisper держится для каждого
    /// языка свой экземпляр.
    private static string KeyOf(SpeechModel model, string language)
        => model.Engine == "whisper" ? model.Id + ":" + language : model.Id;

    /// Гарантирует загруженную модель под язык.
    public bool LoadIfNeeded(string language)
    {
        // A language with no catalog model returns false without loading anything.
        var model = ModelCatalog.ForLanguage(language);
        if (model == null) return false;
        return LoadModel(model, language) != null;
    }

    /// Грузит в память все назначенные модели сразу.
    public void PreloadAssigned()
    {
        var needed = new List<(SpeechModel Model, string Language)>();
        var autoModel = ModelCatalog.ForLanguage("auto");
        if (autoModel != null) needed.Add((autoModel, "auto"));
        foreach (var installed in ModelCatalog.Installed())
            foreach (var lang in ModelCatalog.AssignedLanguages(installed))
                if (ModelCatalog.ForLanguage(lang)?.Id == installed.Id)
                    needed.Add((installed, lang));
        // Deduplicated by load key and capped at four, with the auto model first, so this list
        // never exceeds the cache size; entries already cached may still be evicted to make room.
        foreach (var (m, lang) in needed.DistinctBy(w => KeyOf(w.Model, w.Language)).Take(MaxLoaded))
            LoadModel(m, lang);
    }

    private ISpeechRecognizer? LoadModel(SpeechModel model, string language)
    {
        var key = KeyOf(model, language);
        lock (_gate)
        {
            if (_loaded.TryGetValue(key, out var have))
            {
                // Records are immutable, so a cache hit stores a copy with a fresh UsedAt, which
                // moves it to the back of the eviction order.
                _loaded[key] = have with { UsedAt = DateTime.UtcNow };
                return have.Recognizer;
            }
            try
            {
                var sw = Stopwatch.GetTimestamp();
                // Construction runs while the lock is held, so a transcription waits until loading
                // finishes.
                ISpeechRecognizer recognizer = model.Engine == "gigaam-onnx"
                    ? new GigaAmRecognizer(model.Dir, model.FilePrefix, Threads, model.LanguageSlots)
                    : new SherpaRecognizer(new SherpaOnnx.OfflineRecognizer(BuildConfig(model, language)));
                // Eviction runs only after construction succeeds, so a failed load leaves the
                // cache untouched. Example: with four cached, a fifth key evicts the entry with
                // the oldest UsedAt, which leaves three, and the new entry makes four again.
                EvictIfCrowded();
                _loaded[key] = new Loaded(recognizer, model.Id, DateTime.UtcNow);
                Log.Write($"распознавание: модель {model.Id} загружена за {Stopwatch.GetElapsedTime(sw).TotalMilliseconds:F0} мс " +
                          $"(в памяти: {_loaded.Count})");
                return recognizer;
            }
            catch (Exception ex)
            {
                Log.Write($"распознавание: модель {model.Id} не загрузилась: {ex.Message}");
                return null;
            }
        }
    }

    private void EvictIfCrowded()
    {
        while (_loaded.Count >= MaxLoaded)
        {
            var oldest = _loaded.MinBy(p => p.Value.UsedAt);
            oldest.Value.Recognizer.Dispose();
            _loaded.Remove(oldest.Key);
            Log.Write($"распознавание: модель {oldest.Value.ModelId} выгружена (давно не использовалась)");
        }
    }

    /// <summary>
    /// Leaves two cores free and clamps the result to 1..8: 4 cores give 2, 16 give 8, and 2 give
    /// 1.
    /// </summary>
    private static int Threads => Math.Max(1, Math.Min(8, Environment.ProcessorCount - 2));

    private static SherpaOnnx.OfflineRecognizerConfig BuildConfig(SpeechModel model, string language)
    {
        var c = new SherpaOnnx.OfflineRecognizerConfig();
        c.FeatConfig.SampleRate = GigaAmRecognizer.SampleRate;
        c.FeatConfig.FeatureDim = 80;
        c.DecodingMethod = "greedy_search";
        c.ModelConfig.NumThreads = Threads;
        c.ModelConfig.Debug = 0;
        c.ModelConfig.Provider = "cpu";
        // Both engines load as NeMo transducers; nemo uses the .int8 decoder and joiner files,
        // gigaam uses the plain ones and also sets the feature dimension to 64.
        if (model.Engine is "gigaam" or "nemo")
        {
            var suffix = model.Engine == "nemo" ? ".int8" : "";
            c.ModelConfig.Tokens = model.FilePath("tokens.txt");
            c.ModelConfig.Transducer.Encoder = model.FilePath("encoder.int8.onnx");
            c.ModelConfig.Transducer.Decoder = model.FilePath($"decoder{suffix}.onnx");
            c.ModelConfig.Transducer.Joiner = model.FilePath($"joiner{suffix}.onnx");
            c.ModelConfig.ModelType = "nemo_transducer";
            if (model.Engine == "gigaam") c.FeatConfig.FeatureDim = 64;
        }
        else
        {
            // Example: "whisper-small" gives "small", so the files are small-tokens.txt,
            // small-encoder.int8.onnx and small-decoder.int8.onnx.
            var name = model.Id.Replace("whisper-", ""); // base, small, medium, turbo
            c.ModelConfig.Tokens = model.FilePath($"{name}-tokens.txt");
            c.ModelConfig.Whisper.Encoder = model.FilePath($"{name}-encoder.int8.onnx");
            c.ModelConfig.Whisper.Decoder = model.FilePath($"{name}-decoder.int8.onnx");
            // Пустой язык → авторазпознавание самим Whisper (мультиязычные base/small/medium/turbo)
            c.ModelConfig.Whisper.Language = language is "ru" or "en" or "es" or "pt" ? language : "";
            // Текст на языке оригинала, без перевода на английский
            c.ModelConfig.Whisper.Task = "transcribe";
        }
        return c;
    }

    /// Распознаёт один кусок речи. Пустая строка — ничего не распознано.
    public string Transcribe(float[] samples, string language)
    {
        // Empty input returns an empty string before any model lookup or load.
        if (samples.Length == 0) return "";
        var model = ModelCatalog.ForLanguage(language);
        if (model == null) return "";
        // This is the same lock the cache uses, held from the load through the decode, so decodes
        // never overlap and neither eviction nor Unload can dispose this recognizer before or
        // while it decodes.
        lock (_gate)
        {
            // Loading also refreshes the entry's UsedAt, so a model in use is the last to be evicted.
            var recognizer = LoadModel(model, language);
            if (recognizer == null) return "";
            try { return recognizer.Transcribe(samples, language).Trim(); }
            catch (Exception ex) { Log.Write($"распознавание: ошибка: {ex.Message}"); return ""; }
        }
    }

    public void Unload()
    {
        lock (_gate)
        {
            foreach (var l in _loaded.Values) l.Recognizer.Dispose();
            _loaded.Clear();
        }
    }

    public void Unload(string modelId)
    {
        lock (_gate)
        {
            // ToList takes a snapshot of the keys, because removing entries from the dictionary
            // while enumerating it would throw; for Whisper this drops every per-language
            // instance, for example both "whisper-small:ru" and "whisper-small:en".
            foreach (var key in _loaded.Where(p => p.Value.ModelId == modelId).Select(p => p.Key).ToList())
            {
                _loaded[key].Recognizer.Dispose();
                _loaded.Remove(key);
            }
        }
    }

    /// <summary>
    /// Disposing the engine frees every cached recognizer through Unload.
    /// </summary>
    public void Dispose() => Unload();

    private sealed class SherpaRecognizer(SherpaOnnx.OfflineRecognizer recognizer) : ISpeechRecognizer
    {
        public string Transcribe(float[] samples, string language)
        {
            // A new stream for each chunk, disposed after decoding, so no audio carries over
            // between chunks; the 16000 rate matches FeatConfig.SampleRate.
            using var stream = recognizer.CreateStream();
            stream.AcceptWaveform(GigaAmRecognizer.SampleRate, samples);
            recognizer.Decode(stream);
            return stream.Result.Text ?? "";
        }

        public void Dispose() => recognizer.Dispose();
    }
}
