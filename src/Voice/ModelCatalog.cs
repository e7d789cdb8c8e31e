/*
 * Describes each offline recognition model as an immutable record, covering its files, download
 * source, optional checksums and language data, and keeps a fixed, ordered catalog of them.
 * Install state is never stored; it is worked out each time from whether all of a model's files
 * exist in its own folder under the local application-data models root. Language routing reads
 * per-model language lists and the active model from AppSettings. AssignedLanguages walks the
 * catalog in order, so earlier installed models claim their default languages first. ForLanguage
 * uses those assignments and then falls back to ever broader installed models.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// <summary>
/// Описание одной модели распознавания: какие файлы качать с Hugging Face и где она лежит на диске.
/// </summary>
public sealed record SpeechModel(string Id, string Engine, string DisplayName, string SizeText, string Note,
    string Repo, string[] Files, bool MultiLingual,
    string Revision = "main",
    // Подпапка в репозитории, откуда качать каждый файл (например "rnnt"): скачивается
    // <revision>/<RemoteDir>/<файл>. На диске файл всё равно лежит плоско в папке модели.
    string RemoteDir = "",
    // Проверка целостности: Sha256[имя_файла] = ожидаемый sha256.
    IReadOnlyDictionary<string, string>? Sha256 = null,
    // На каких языках модель надёжно распознаёт речь. null — как у MultiLingual (всё или только ru).
    string[]? Speaks = null,
    // С какими языками слушать из коробки, когда своего задания для модели нет.
    string[]? DefaultLanguages = null,
    // Префикс имён файлов в репозитории ("v4_rnnt", "multilingual_v2_rnnt").
    // LanguageSlots: языки модели в порядке её языковых слотов.
    string FilePrefix = "", string[]? LanguageSlots = null)
{
    // Каталог модели на диске.
    public string Dir => Path.Combine(ModelCatalog.ModelsDir, Id);

    /// <summary>
    /// Files are always stored flat in Dir, even when they are downloaded from a RemoteDir
    /// subfolder, so only the bare file name is joined here.
    /// </summary>
    public string FilePath(string file) => Path.Combine(Dir, file);

    // Признак «скачана»: все файлы на месте.
    public bool IsInstalled() => Files.All(f => File.Exists(FilePath(f)));

    public string DownloadUrl(string file) =>
        $"{Core.ModelHost.BaseUrl}/{Repo}/resolve/{Revision}/{(RemoteDir.Length > 0 ? RemoteDir + "/" : "")}{file}";

    /// <summary>
    /// Sums the sizes of all files under Dir, including subfolders, so extra files count too. A
    /// missing folder or any I/O error during enumeration gives 0 instead of an exception.
    /// </summary>
    public long DiskSize()
    {
        try
        {
            if (!Directory.Exists(Dir)) return 0;
            return new DirectoryInfo(Dir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }
        catch { return 0; }
    }
}

public static class ModelCatalog
{
    // Папка с моделями (создаётся по требованию).
    public static string ModelsDir
    {
        // Every read creates the root folder if it is missing, so callers such as Dir never have
        // to create it themselves. The per-model folder is not created here.
        get
        {
            var p = Path.Combine(System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.LocalApplicationData), "Tyrypyry", "models");
            Directory.CreateDirectory(p);
            return p;
        }
    }

    // Whisper: encoder и decoder — отдельными файлами.
    private static SpeechModel Whisper(string name, string display, string size, string note) => new(
        "whisper-" + name, "whisper", display, size, note,
        "csukuangfj/sherpa-onnx-whisper-" + name,
        new[] { name + "-encoder.int8.onnx", name + "-decoder.int8.onnx", name + "-tokens.txt" },
        MultiLingual: true);

    /// <summary>
    /// Same layout as Whisper("turbo"), but with its own display name and size text.
    /// </summary>
    private static SpeechModel WhisperTurbo() => new(
        "whisper-turbo", "whisper", "Whisper large-v3-turbo", "~1 ГБ", "максимум качества, многоязычная",
        "csukuangfj/sherpa-onnx-whisper-turbo",
        new[] { "turbo-encoder.int8.onnx", "turbo-decoder.int8.onnx", "turbo-tokens.txt" },
        MultiLingual: true);

    // Удаляет лишний turbo-encoder.weights: для int8-сборки он не нужен.
    public static void CleanupStaleFiles()
    {
        // Any failure is logged and swallowed, so callers never see an exception from this
        // cleanup.
        try
        {
            var stale = Path.Combine(ModelsDir, "whisper-turbo", "turbo-encoder.weights");
            if (!File.Exists(stale)) return;
            // Integer division rounds down, so a file smaller than 1 MB is logged as 0 MB.
            var mb = new FileInfo(stale).Length / (1024 * 1024);
            File.Delete(stale);
            Log.Write($"модели: удалён лишний файл turbo-encoder.weights ({mb} МБ) — он не нужен для int8-сборки");
        }
        catch (System.Exception ex) { Log.Write("модели: уборка не удалась — " + ex.Message); }
    }

    /// <summary>
    /// The revision is pinned to a commit and files come from the "rnnt" subfolder. Sha256 keys
    /// must match the entries in Files exactly. Speaks limits CanSpeak to ru and en even though
    /// MultiLingual is true.
    /// </summary>
    public static readonly SpeechModel GigaAmV4 = new(
        "gigaam-v4", "gigaam-onnx",
        "GigaAM v4 (Сбер)", "~245 МБ",
        "русский и английский, самая точная; сама ставит знаки и заглавные",
        "ai-babai/gigaam-v4-onnx",
        new[] { "v4_rnnt_encoder.int8.onnx", "v4_rnnt_advance.onnx", "v4_rnnt_e2e_tokenizer.model", "v4_rnnt_mel.npz" },
        MultiLingual: true, Revision: "b383b237364db47ff2e0682cde51be5396c97b7b",
        RemoteDir: "rnnt",
        Sha256: new Dictionary<string, string>
        {
            ["v4_rnnt_encoder.int8.onnx"] = "4cc7dd3e2a5f1503239df920976d419287f67df87f1849fff0c34ce4b3d58e20",
            ["v4_rnnt_advance.onnx"] = "d992302d83f03367202d4200cbdf2f74e65cb36d1e553f5ce330e73f26949b45",
            ["v4_rnnt_e2e_tokenizer.model"] = "f547bcb38e071694ef1ddb25d9d40c86b4ab88cd0b16ab9fd52f27dd52c48e39",
            ["v4_rnnt_mel.npz"] = "8c6fe983296b38324dc41bff809d65dd9199d064f7873936d0b9e71f2e53784d",
        },
        Speaks: new[] { "ru", "en" },
        DefaultLanguages: new[] { "ru", "en" }, FilePrefix: "v4_rnnt");

    /// <summary>
    /// There is no RemoteDir, so files are fetched from the repository root. Speaks is null and
    /// MultiLingual is true, so CanSpeak accepts any language. The first LanguageSlots entry is
    /// "auto".
    /// </summary>
    public static readonly SpeechModel GigaAmMulti = new(
        "gigaam-multilingual-v2", "gigaam-onnx",
        "GigaAM Multilingual v2 (Сбер)", "~775 МБ",
        "21 язык: исп., порт., рус., англ.; сама ставит знаки и заглавные",
        "ai-babai/gigaam-multilingual-v2-onnx",
        new[] { "multilingual_v2_rnnt_encoder.int8.onnx", "multilingual_v2_rnnt_advance.onnx",
            "multilingual_v2_rnnt_e2e_tokenizer.model", "multilingual_v2_rnnt_mel.npz" },
        MultiLingual: true, Revision: "a9885c32af82df8fc72f0659c9bab5599e566290",
        Sha256: new Dictionary<string, string>
        {
            ["multilingual_v2_rnnt_encoder.int8.onnx"] = "0c460231ed0d57e2f6251601d5459dd05cf55ab6a50b55ae2de9333f5bf58d3d",
            ["multilingual_v2_rnnt_advance.onnx"] = "7cba5f1245f9c14d2b9ec70c33d49b83babd864bb6753e8b6031dd4d7f1e80cc",
            ["multilingual_v2_rnnt_e2e_tokenizer.model"] = "3b049685e51a893350452f31613b47f4bd7640857f53facdf32266de82df3c0a",
            ["multilingual_v2_rnnt_mel.npz"] = "8c6fe983296b38324dc41bff809d65dd9199d064f7873936d0b9e71f2e53784d",
        },
        DefaultLanguages: new[] { "es", "pt" }, FilePrefix: "multilingual_v2_rnnt",
        LanguageSlots: new[] { "auto", "ru", "en", "kk", "ky", "uz", "be", "fr", "es", "ba", "ka", "hy",
            "ro", "tk", "az", "tg", "de", "it", "nl", "pl", "pt", "tt" });

    /// <summary>
    /// MultiLingual is false and Speaks is null, so CanSpeak accepts only "ru". The file names are
    /// the same as GigaAmPunct, but the different Id keeps each set in its own folder.
    /// </summary>
    public static readonly SpeechModel GigaAm = new(
        "gigaam-v3", "gigaam", "GigaAM v3 (Сбер)", "~220 МБ", "русский, без знаков препинания; запасная",
        "csukuangfj/sherpa-onnx-nemo-transducer-giga-am-v3-russian-2025-12-16",
        new[] { "encoder.int8.onnx", "decoder.onnx", "joiner.onnx", "tokens.txt" }, MultiLingual: false);

    public static readonly SpeechModel GigaAmPunct = new(
        "gigaam-v3-punct", "gigaam", "GigaAM v3 · пунктуация (Сбер)", "~220 МБ",
        "русский, сам ставит знаки и заглавные; запасная (прежняя основная)",
        "csukuangfj/sherpa-onnx-nemo-transducer-punct-giga-am-v3-russian-2025-12-16",
        new[] { "encoder.int8.onnx", "decoder.onnx", "joiner.onnx", "tokens.txt" }, MultiLingual: false);

    public static readonly SpeechModel Parakeet = new(
        "parakeet-tdt-v3", "nemo", "Parakeet TDT v3 (NVIDIA)", "~670 МБ",
        "25 языков: исп., порт., рус., англ.; сама ставит знаки",
        "csukuangfj/sherpa-onnx-nemo-parakeet-tdt-0.6b-v3-int8",
        new[] { "encoder.int8.onnx", "decoder.int8.onnx", "joiner.int8.onnx", "tokens.txt" },
        MultiLingual: true);

    /// <summary>
    /// Order matters. AssignedLanguages lets earlier installed models claim default languages
    /// first, and ForLanguage and the Installed helpers return the first match in this order.
    /// </summary>
    public static readonly SpeechModel[] All = new[]
    {
        GigaAmV4, GigaAmMulti, GigaAmPunct, GigaAm, Parakeet,
        Whisper("base", "Whisper base", "~160 МБ", "быстрая, базовая точность"),
        Whisper("small", "Whisper small", "~375 МБ", "баланс качества и скорости"),
        Whisper("medium", "Whisper medium", "~950 МБ", "выше точность, медленнее"),
        WhisperTurbo(),
    };

    /// <summary>
    /// Returns null for an unknown id, which Active turns into GigaAmV4.
    /// </summary>
    public static SpeechModel? ById(string id) => All.FirstOrDefault(m => m.Id == id);

    // Активная модель из настроек; по умолчанию GigaAmV4.
    public static SpeechModel Active() => ById(AppSettings.Shared.VoiceModel) ?? GigaAmV4;

    public static IEnumerable<SpeechModel> Installed() => All.Where(m => m.IsInstalled());

    public static bool AnyInstalled() => All.Any(m => m.IsInstalled());

    /// <summary>
    /// The languages Reach counts over. "auto" is not included.
    /// </summary>
    public static readonly string[] Languages = new[] { "ru", "en", "es", "pt" };

    // Знает ли модель язык: по Speaks, а без него — многоязычная знает всё, остальные только ru.
    public static bool CanSpeak(SpeechModel model, string language)
    {
        // Speaks, when present, overrides MultiLingual completely.
        if (model.Speaks is not null) return model.Speaks.Contains(language);
        return model.MultiLingual || language == "ru";
    }

    // Сколько языков из Languages знает модель.
    private static int Reach(SpeechModel model) => Languages.Count(l => CanSpeak(model, l));

    // Языки, закреплённые за моделью: заданные пользователем, а без задания — языки по умолчанию,
    // ещё не занятые установленными моделями выше по списку.
    public static string[] AssignedLanguages(SpeechModel model)
    {
        // Collects languages claimed by installed models that come before the requested model in
        // All.
        var taken = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (var m in All)
        {
            // A user-set list is filtered only by CanSpeak, so it can overlap with languages
            // already taken. Defaults also skip anything already taken. For example, with GigaAmV4
            // (ru, en) and GigaAmMulti (es, pt) installed and no user lists, Parakeet gets the
            // fallback en, es, pt with all three removed, leaving it an empty list.
            var own = AppSettings.Shared.HasModelLanguages(m.Id)
                ? AppSettings.Shared.ModelLanguages(m.Id, System.Array.Empty<string>()).Where(l => CanSpeak(m, l)).ToArray()
                : (m.DefaultLanguages ?? (m.MultiLingual ? new[] { "en", "es", "pt" } : new[] { "ru" }))
                    .Where(l => CanSpeak(m, l) && !taken.Contains(l)).ToArray();
            // Returns the list even if the requested model is not installed. Models that come
            // after it never affect its result.
            if (m.Id == model.Id) return own;
            // Models that are not installed claim nothing, so their defaults pass to later models.
            if (m.IsInstalled()) taken.UnionWith(own);
        }
        // Reached only when no catalog entry has model.Id.
        return System.Array.Empty<string>();
    }

    // Модель для языка: закреплённая за ним → любая, что его знает → активная многоязычная →
    // самая многоязычная из установленных → любая установленная.
    public static SpeechModel? ForLanguage(string language)
    {
        // For auto-detection a model that can handle several languages is preferred. Reach is 4
        // for GigaAmMulti and Parakeet, 2 for GigaAmV4 and 1 for the Russian-only models.
        if (language is "" or "auto")
        {
            var activeModel = Active();
            if (activeModel.IsInstalled() && Reach(activeModel) > 1) return activeModel;
            var general = All.Where(m => m.IsInstalled() && Reach(m) > 1).MaxBy(Reach);
            if (general is not null) return general;
            // Returns null when nothing is installed.
            return All.FirstOrDefault(m => m.IsInstalled());
        }
        // An explicit or default assignment wins over catalog order alone.
        var own = All.FirstOrDefault(m => m.IsInstalled() && AssignedLanguages(m).Contains(language));
        if (own is not null) return own;

        // When no model is assigned the language, the first installed model that can speak it is
        // used.
        var reachable = All.FirstOrDefault(m => m.IsInstalled() && CanSpeak(m, language));
        if (reachable is not null) return reachable;

        var active = Active();
        if (active.IsInstalled() && Reach(active) > 1) return active;
        // Last resort, even if the model cannot speak the language. Returns null only when no
        // model is installed.
        return All.Where(m => m.IsInstalled() && Reach(m) > 1).MaxBy(Reach)
            ?? All.FirstOrDefault(m => m.IsInstalled());
    }
}
