namespace Tyrypyry.Translate;

/// Модель машинного перевода: пара языков и источник чекпоинта.
///
/// From/To — коды языков (ru, en); папка модели на машине — From-To.
///
/// Repo — репозиторий на Hugging Face с ONNX в подкаталоге onnx/.
/// Квантизованные энкодер и декодировщик на диске хранятся под упрощёнными именами.
public sealed record TranslationModel(string From, string To, string Repo)
{
    /// <summary>
    /// Remote paths relative to the repo root; LocalName maps them to the names IsInstalled checks.
    /// </summary>
    public static readonly string[] Files =
    [
        "onnx/encoder_model_quantized.onnx",
        "onnx/decoder_model_quantized.onnx",
        "tokenizer.json",
        "generation_config.json"
    ];

    public string Id => $"{From}-{To}";

    public string Dir => Path.Combine(TranslationModels.ModelsDir, Id);

    public string EncoderPath => Path.Combine(Dir, "encoder.onnx");
    public string DecoderPath => Path.Combine(Dir, "decoder.onnx");
    public string TokenizerPath => Path.Combine(Dir, "tokenizer.json");
    public string GenerationConfigPath => Path.Combine(Dir, "generation_config.json");

    /// Имя файла на машине: упрощено, а не обрезка. encoder_model_quantized.onnx
    /// на диске живёт как encoder.onnx; квантизованный декодировщик — decoder.onnx.
    /// Остальные файлы чекпоинта имени не меняют.
    public string LocalName(string remote)
    {
        string name = Path.GetFileName(remote);
        // Only the directory part is dropped; names outside these two pass through unchanged, so
        // onnx/x.onnx becomes x.onnx.
        return name switch
        {
            "encoder_model_quantized.onnx" => "encoder.onnx",
            "decoder_model_quantized.onnx" => "decoder.onnx",
            _ => name
        };
    }

    /// <summary>
    /// All four files must exist; a partly downloaded folder counts as not installed and
    /// translation returns null.
    /// </summary>
    public bool IsInstalled() =>
        File.Exists(EncoderPath) && File.Exists(DecoderPath) && File.Exists(TokenizerPath) &&
        File.Exists(GenerationConfigPath);

    /// <summary>
    /// Always resolves from the main branch, so the files follow whatever that branch holds.
    /// </summary>
    public string Url(string file) => $"{Core.ModelHost.BaseUrl}/{Repo}/resolve/main/{file}";
}
