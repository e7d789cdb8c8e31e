/*
 * The offline translation pack: two OPUS-MT models (ru→en and en→ru) kept in a "translate" folder
 * beside the speech models. The pack downloads the way ModelDownloader fetches a speech model:
 * file sizes come from HEAD requests first so one progress fraction covers every file of both
 * models, the files go into a ".part" folder beside each model folder, and the folders move into
 * place only when every file has arrived. Failure or cancellation deletes the ".part" folders and
 * returns false; LastCancelled tells the two cases apart. One download runs at a time.
 */
using Tyrypyry.Core;
using Tyrypyry.Voice;

namespace Tyrypyry.Translate;

/// Пакет моделей перевода «русский ↔ английский»: где лежит, установлен ли, скачивание с
/// прогрессом и отменой, удаление.
public static class TranslationModels
{
    private static CancellationTokenSource? _cts;

    /// Папка моделей перевода — «translate» рядом с папкой моделей распознавания (создаётся по
    /// требованию).
    public static string ModelsDir
    {
        get
        {
            var p = Path.Combine(Path.GetDirectoryName(ModelCatalog.ModelsDir)!, "translate");
            Directory.CreateDirectory(p);
            return p;
        }
    }

    /// <summary>The pack: the ONNX exports of the OPUS-MT checkpoints for both directions.</summary>
    public static readonly TranslationModel[] All =
    [
        new("ru", "en", "Xenova/opus-mt-ru-en"),
        new("en", "ru", "Xenova/opus-mt-en-ru"),
    ];

    /// Модель для языковой пары; null — такой пары в пакете нет.
    public static TranslationModel? For(string from, string to) =>
        All.FirstOrDefault(m => m.From == from && m.To == to);

    public static bool AllInstalled() => All.All(m => m.IsInstalled());

    /// <summary>Bytes the pack takes on disk; a missing folder or an I/O error counts as 0.</summary>
    public static long DiskSize()
    {
        try
        {
            return All.Where(m => Directory.Exists(m.Dir))
                .Sum(m => new DirectoryInfo(m.Dir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length));
        }
        catch { return 0; }
    }

    public static bool IsDownloading => _cts != null;

    /// Доля 0..1 текущего скачивания.
    public static double Progress { get; private set; }
    public static event Action<double>? ProgressChanged;

    /// Последнее скачивание отменено пользователем, а не упало.
    public static bool LastCancelled { get; private set; }

    /// Скачивает все файлы обеих моделей. Вернёт false при отмене и ошибке.
    public static async Task<bool> DownloadAllAsync(Action<double> progress)
    {
        if (IsDownloading) return false;
        LastCancelled = false;
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        void Report(double p) { Progress = p; progress(p); ProgressChanged?.Invoke(p); }
        Report(0);

        var files = All.SelectMany(m => TranslationModel.Files.Select(f =>
            (Url: m.Url(f), Dest: Path.Combine(m.Dir + ".part", m.LocalName(f))))).ToArray();
        try
        {
            foreach (var m in All)
            {
                if (Directory.Exists(m.Dir + ".part")) Directory.Delete(m.Dir + ".part", true);
                Directory.CreateDirectory(m.Dir + ".part");
            }

            // Сначала размеры всех файлов — один общий прогресс на весь пакет
            var sizes = new long[files.Length];
            long total = 0;
            for (var i = 0; i < files.Length; i++) total += sizes[i] = await ModelDownloader.ContentLengthAsync(files[i].Url, token);
            if (total <= 0) total = 1;

            long done = 0;
            for (var i = 0; i < files.Length; i++)
            {
                long fileDone = 0;
                await ModelDownloader.DownloadFileAsync(files[i].Url, files[i].Dest,
                    read => { fileDone = read; Report(Math.Clamp((double)(done + read) / total, 0, 1)); }, token);
                done += fileDone > 0 ? fileDone : sizes[i];
                Report(Math.Clamp((double)done / total, 0, 1));
            }

            // Все файлы на месте — папки встают на место моделей.
            foreach (var m in All)
            {
                if (Directory.Exists(m.Dir)) Directory.Delete(m.Dir, true);
                Directory.Move(m.Dir + ".part", m.Dir);
            }
            Report(1);
            Log.Write("модели перевода скачаны");
            return true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            LastCancelled = true;
            Log.Write("скачивание моделей перевода отменено");
            Cleanup();
            return false;
        }
        catch (Exception ex)
        {
            Log.Write($"ошибка скачивания моделей перевода: {ex.Message}");
            Cleanup();
            return false;
        }
        finally
        {
            _cts.Dispose();
            _cts = null;
        }
    }

    private static void Cleanup()
    {
        foreach (var m in All)
            ModelDownloader.TryCleanup(m.Dir + ".part");
    }

    /// <summary>Cancels the running download; when nothing is running it does nothing.</summary>
    public static void Cancel() => _cts?.Cancel();

    /// Удаляет обе модели; загруженные в память сессии выгружаются.
    public static void DeleteAll()
    {
        TranslationEngine.Shared.Unload();
        foreach (var m in All)
        {
            try
            {
                if (Directory.Exists(m.Dir)) Directory.Delete(m.Dir, true);
                Log.Write($"модель перевода удалена: {m.Id}");
            }
            catch (Exception ex) { Log.Write($"ошибка удаления модели перевода {m.Id}: {ex.Message}"); }
        }
    }
}
