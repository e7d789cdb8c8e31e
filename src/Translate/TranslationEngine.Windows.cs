using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Tyrypyry.Core;

namespace Tyrypyry.Translate;

/// Локальный перевод MarianMT на ONNX Runtime (уже в составе через
/// sherpa-onnx).
///
/// Весь инференс — в одном месте. Очередь реализована семафором на захват.
///
/// Здесь описан MarianMT: декодировщик без кэша, префикс прогоняется целиком
/// на каждом шаге.
public sealed class TranslationEngine : ITranslateService, IDisposable
{
    /// <summary>
    /// Single process-wide instance, so every caller shares one session cache and one semaphore
    /// queue.
    /// </summary>
    public static readonly TranslationEngine Shared = new();

    /// <summary>
    /// Keyed by model folder path with ordinal comparison; two spellings of the same folder load
    /// the model twice.
    /// </summary>
    private readonly Dictionary<string, Loaded> _sessions = new(StringComparer.Ordinal);
    // Таймаута нет: вызовы перевода просто встают в очередь друг за другом.
    private readonly SemaphoreSlim _lock = new(1, 1);

    /// <summary>
    /// Holds one loaded model; the tokenizer has no Dispose here, only the two ONNX sessions are
    /// released.
    /// </summary>
    private sealed class Loaded : IDisposable
    {
        public required InferenceSession Encoder { get; init; }
        public required InferenceSession Decoder { get; init; }
        public required MarianTokenizer Tokenizer { get; init; }

        public void Dispose()
        {
            Encoder.Dispose();
            Decoder.Dispose();
        }
    }

    private TranslationEngine()
    {
    }

    /// Установлены ли модели перевода.
    public bool ModelsInstalled => TranslationModels.AllInstalled();

    /// Переводит по языковой паре. Нет такой пары в установленных моделях — null:
    /// вызывающий оставляет текст без перевода. Модель загружается при первом
    /// вызове и держится до Unload/Dispose.
    public async Task<string?> TranslateAsync(string text, string from, string to)
    {
        TranslationModel? model = TranslationModels.For(from, to);
        // Checked before taking the lock, so a missing pair returns null without waiting behind
        // other translations.
        if (model == null || !model.IsInstalled()) return null;

        await _lock.WaitAsync();
        try
        {
            // Load and Run stay under the lock because the session dictionary is not thread-safe.
            Loaded? loaded = Load(model.Dir);
            return loaded == null ? null : Run(loaded, text);
        }
        catch (Exception ex)
        {
            // Any failure becomes null, so dictation continues with the original text.
            Log.Write($"перевод: ошибка: {ex.Message}");
            return null;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// Для шва Engine.Translate: нет модели или перевода — "", как обещает ITranslateService.
    async Task<string> ITranslateService.TranslateAsync(string text, string from, string to) =>
        await TranslateAsync(text, from, to) ?? "";

    /// Переводит моделью из конкретной папки, а не по языковой паре.
    /// Та же очередь семафора, что у TranslateAsync.
    public string? TranslateInDir(string modelDir, string text)
    {
        // Blocking wait; calling this on a thread that also awaits TranslateAsync queues behind
        // it.
        _lock.Wait();
        try
        {
            Loaded? loaded = Load(modelDir);
            return loaded == null ? null : Run(loaded, text);
        }
        catch (Exception ex)
        {
            Log.Write($"перевод: ошибка: {ex.Message}");
            return null;
        }
        finally
        {
            _lock.Release();
        }
    }

    private Loaded? Load(string dir)
    {
        // A failed load is not cached, so the next call retries reading the files.
        if (_sessions.TryGetValue(dir, out Loaded? existing)) return existing;
        string name = Path.GetFileName(dir);
        InferenceSession? encoder = null, decoder = null;

        try
        {
            DateTime t0 = DateTime.UtcNow;
            // Half the cores capped at 4 for intra-op work: 16 cores give 4 threads, 2 cores give
            // 1, 1 core still gives 1.
            using var options = new SessionOptions
            {
                GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL,
                InterOpNumThreads = 1,
                IntraOpNumThreads = Math.Max(1, Math.Min(4, Environment.ProcessorCount / 2))
            };

            encoder = new InferenceSession(Path.Combine(dir, "encoder.onnx"), options);
            decoder = new InferenceSession(Path.Combine(dir, "decoder.onnx"), options);
            var loaded = new Loaded
            {
                Encoder = encoder,
                Decoder = decoder,
                Tokenizer = MarianTokenizer.Load(Path.Combine(dir, "tokenizer.json"),
                                                 Path.Combine(dir, "generation_config.json"))
            };
            // Stored only after both sessions and the tokenizer load; a throw mid-way leaves no
            // partial entry, and the sessions already made are disposed below.
            _sessions[dir] = loaded;
            Log.Write($"перевод: модель {name} загружена за {(DateTime.UtcNow - t0).TotalMilliseconds:F0} мс");
            return loaded;
        }
        catch (Exception ex)
        {
            encoder?.Dispose();
            decoder?.Dispose();
            Log.Write($"перевод: модель {name} не загрузилась: {ex.Message}");
            return null;
        }
    }

    private static string Run(Loaded m, string text)
    {
        MarianTokenizer tok = m.Tokenizer;
        long[] ids = tok.Encode(text);
        // Empty tokenization yields an empty string, not null, so the caller treats it as a
        // translated result.
        if (ids.Length == 0) return "";

        int n = ids.Length;
        var source = new DenseTensor<long>(ids, [1, n]);
        // All-ones mask: a single unpadded sentence, every source token attended.
        var mask = new DenseTensor<long>(Enumerable.Repeat(1L, n).ToArray(), [1, n]);

        var encIn = new List<NamedOnnxValue>();
        // Inputs are matched by name substring because exported models name them differently; an
        // unmatched input is simply not passed.
        foreach (string name in m.Encoder.InputMetadata.Keys)
        {
            if (name.Contains("attention_mask")) encIn.Add(NamedOnnxValue.CreateFromTensor(name, mask));
            else if (name.Contains("input_ids")) encIn.Add(NamedOnnxValue.CreateFromTensor(name, source));
        }

        using var encOut = m.Encoder.Run(encIn);
        Tensor<float> hidden = encOut.First().AsTensor<float>();
        // Copies into a dense tensor only when the output is not already one, since the decoder
        // input needs a DenseTensor.
        DenseTensor<float> hiddenDense = hidden as DenseTensor<float>
            ?? new DenseTensor<float>(hidden.ToArray(), hidden.Dimensions.ToArray());

        // Защита от разбегания: без потолка ответ на сбой
        // модели — бесконечная генерация.
        int limit = Math.Min(512, n * 2 + 24);

        // Decoding starts from the model's decoder start token, which is stripped again before
        // Decode.
        var generated = new List<long> { tok.DecoderStartId };

        string idsName = "", hiddenName = "", maskName = "";
        foreach (string name in m.Decoder.InputMetadata.Keys)
        {
            if (name.Contains("encoder_hidden_states")) hiddenName = name;
            else if (name.Contains("attention_mask")) maskName = name;
            else if (name.Contains("input_ids")) idsName = name;
        }
        // The encoder mask is optional for the decoder; token ids and encoder states are required.
        if (idsName.Length == 0 || hiddenName.Length == 0)
        {
            Log.Write("перевод: неожиданный набор входов у декодировщика");
            return "";
        }

        for (int step = 0; step < limit; step++)
        {
            // Без кэша: каждый шаг прогоняет весь выведенный префикс.
            var decIn = new List<NamedOnnxValue>
            {
                NamedOnnxValue.CreateFromTensor(idsName,
                    new DenseTensor<long>(generated.ToArray(), [1, generated.Count])),
                NamedOnnxValue.CreateFromTensor(hiddenName, hiddenDense)
            };
            // The source mask, not a decoder mask: it tells cross-attention which encoder
            // positions are real.
            if (maskName.Length > 0) decIn.Add(NamedOnnxValue.CreateFromTensor(maskName, mask));

            using var decOut = m.Decoder.Run(decIn);
            Tensor<float> logits = decOut.First().AsTensor<float>();
            // Форма [1, длина, словарь]: берём последнюю позицию.
            int vocab = logits.Dimensions[^1];
            // For a prefix of 3 tokens and vocabulary 1000, the last row starts at offset 2000.
            int offset = (logits.Dimensions[1] - 1) * vocab;
            var flat = logits.ToArray();
            int best = 0;
            float bestScore = float.NegativeInfinity;
            // Greedy argmax; on ties the lower id wins because only a strictly greater score
            // replaces it.
            for (int v = 0; v < vocab; v++)
            {
                float s = flat[offset + v];
                if (s > bestScore) { bestScore = s; best = v; }
            }

            // EOS is never added, so the output ends at the last real token; hitting the limit
            // returns the text as is.
            if (best == tok.EosId) break;
            generated.Add(best);
        }

        // Skip(1) drops the decoder start token added before the loop.
        return tok.Decode(generated.Skip(1));
    }

    public void Unload()
    {
        _lock.Wait();
        try
        {
            // Takes the lock so no session is disposed while Run is using it.
            foreach (var m in _sessions.Values) m.Dispose();
            _sessions.Clear();
        }
        finally
        {
            _lock.Release();
        }
    }

    public void Dispose() => Unload();
}
