/*
 * Downloads every file of a speech model into a sibling ".part" folder, reports one combined
 * progress fraction, checks optional SHA-256 sums and then moves the folder into place. The shared
 * instance runs one download at a time: DownloadAsync owns a CancellationTokenSource that Cancel
 * triggers, and its finally block clears DownloadingId and the source so the next call can start.
 * File sizes are fetched with HEAD requests before any body, so a single fraction covers all
 * files. Failure or cancellation deletes the partial folder and returns false, and LastCancelled
 * tells the two cases apart.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// Скачивает выбранную пользователем модель — только по его клику, с прогрессом и отменой.
/// Файлы качаются в папку «.part» рядом с ней и, когда все скачаны, атомарно встают на место:
/// половинчатую модель код не считает установленной, брошенное скачивание подчищается.
public sealed class ModelDownloader
{
    /// <summary>
    /// The single instance the UI shares, so IsDownloading, Progress and ProgressChanged always
    /// describe the one running download.
    /// </summary>
    public static readonly ModelDownloader Shared = new();

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(30) };

    /// Модель, которая сейчас качается (null — ничего). Одно скачивание за раз.
    public string? DownloadingId { get; private set; }
    public bool IsDownloading => DownloadingId != null;

    /// Доля 0..1 текущего скачивания.
    public double Progress { get; private set; }
    public event Action<double>? ProgressChanged;

    /// Последнее скачивание отменено пользователем (а не упало) — по этому признаку окно
    /// показывает «Скачивание отменено.» вместо «Не удалось скачать модель.»
    public bool LastCancelled { get; private set; }

    private CancellationTokenSource? _cts;

    /// Скачивает модель целиком (все её файлы). Вернёт false при отмене и ошибке.
    public async Task<bool> DownloadAsync(SpeechModel model, Action<double> progress)
    {
        // A second call while a download runs returns false at once and leaves the running
        // download's state untouched.
        if (IsDownloading) return false;
        DownloadingId = model.Id;
        LastCancelled = false;
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        // Each value goes to three places: the Progress property, the caller's callback and the
        // ProgressChanged subscribers.
        void Report(double p) { Progress = p; progress(p); ProgressChanged?.Invoke(p); }
        Report(0);

        var tmpDir = model.Dir + ".part";
        try
        {
            // Leftovers from an earlier interrupted attempt are wiped so that no stale file mixes
            // into this download.
            if (Directory.Exists(tmpDir)) Directory.Delete(tmpDir, true);
            Directory.CreateDirectory(tmpDir);

            // Сначала размеры всех файлов — иначе прогресс дёргается файл за файлом
            var sizes = new long[model.Files.Length];
            long total = 0;
            for (var i = 0; i < model.Files.Length; i++)
                total += Math.Max(0, sizes[i] = await ContentLengthAsync(model.DownloadUrl(model.Files[i]), token));
            // If every size is unknown, the total becomes 1 to avoid dividing by zero, and the
            // Clamp calls below then hold the fraction at 1.
            if (total <= 0) total = 1;

            long done = 0;
            for (var i = 0; i < model.Files.Length; i++)
            {
                var file = model.Files[i];
                var dest = Path.Combine(tmpDir, file);
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                long fileDone = 0;
                // Example: sizes 100 and 300 give a total of 400; after the first file done is 100
                // and progress is 0.25, and 150 bytes into the second file it reports
                // (100+150)/400 = 0.625.
                await DownloadFileAsync(model.DownloadUrl(file), dest,
                    read => { fileDone = read; Report(Math.Clamp((double)(done + read) / total, 0, 1)); },
                    token);
                // The bytes actually read take priority over the HEAD size, which is used only
                // when nothing was read, as for an empty file.
                done += fileDone > 0 ? fileDone : Math.Max(0, sizes[i]);
                Report(Math.Clamp((double)done / total, 0, 1));
                // Only files listed in Sha256 are checked; a mismatch throws into the general
                // catch, which removes the partial folder.
                if (model.Sha256 is { } sums && sums.TryGetValue(file, out var expected))
                {
                    var actual = await Sha256Async(dest, token);
                    // Convert.ToHexString returns uppercase hex, so the comparison ignores case
                    // and accepts sums written in lowercase.
                    if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException(
                            $"контрольная сумма файла {file} не совпала (ждали {expected[..12]}…, получили {actual[..12]}…)");
                }
            }

            // An installed copy is removed only after every file has been fetched and verified,
            // and then the ".part" folder is renamed to the model folder.
            if (Directory.Exists(model.Dir)) Directory.Delete(model.Dir, true);
            Directory.Move(tmpDir, model.Dir);
            Report(1);
            Log.Write($"модель скачана: {model.Id}");
            return true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            LastCancelled = true;
            Log.Write($"скачивание отменено: {model.Id}");
            TryCleanup(tmpDir);
            return false;
        }
        catch (Exception ex)
        {
            Log.Write($"ошибка скачивания {model.Id}: {ex.Message}");
            TryCleanup(tmpDir);
            return false;
        }
        finally
        {
            // Clearing the source here turns a later Cancel into a no-op and lets the next
            // DownloadAsync start.
            DownloadingId = null;
            _cts?.Dispose();
            _cts = null;
        }
    }

    internal static void TryCleanup(string dir)
    {
        // Errors during cleanup are swallowed so that they never replace the false result the
        // caller gets.
        try { if (Directory.Exists(dir)) Directory.Delete(dir, true); } catch { }
    }

    /// <summary>
    /// Streams the file through SHA-256 without loading it whole and returns the hash as uppercase
    /// hex.
    /// </summary>
    private static async Task<string> Sha256Async(string path, CancellationToken token)
    {
        await using var stream = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream, token);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Asks only for headers; a network error, a non-success status or a missing Content-Length all
    /// give 0.
    /// </summary>
    internal static async Task<long> ContentLengthAsync(string url, CancellationToken token)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Head, url);
            using var resp = await Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token);
            return resp.IsSuccessStatusCode ? resp.Content.Headers.ContentLength ?? 0 : 0;
        }
        catch { return 0; }
    }

    internal static async Task DownloadFileAsync(string url, string dest,
        Action<long> onRead, CancellationToken token)
    {
        // ResponseHeadersRead lets the body stream in 64 KiB chunks instead of being buffered
        // whole, and a non-success status throws here.
        using var resp = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
        resp.EnsureSuccessStatusCode();
        await using var src = await resp.Content.ReadAsStreamAsync(token);
        await using var dst = File.Create(dest);
        var buffer = new byte[65536];
        long read = 0;
        int n;
        while ((n = await src.ReadAsync(buffer, token)) > 0)
        {
            await dst.WriteAsync(buffer.AsMemory(0, n), token);
            read += n;
            // Passes the running byte total for this file, not the size of the chunk.
            onRead(read);
        }
    }

    /// <summary>
    /// Cancels the running download; when nothing is running it does nothing.
    /// </summary>
    public void Cancel() => _cts?.Cancel();

    /// Удаляет скачанную модель.
    public static bool Delete(SpeechModel model)
    {
        // A missing folder still counts as success and is logged as deleted; only a failing delete
        // returns false.
        try
        {
            if (Directory.Exists(model.Dir)) Directory.Delete(model.Dir, true);
            Log.Write($"модель удалена: {model.Id}");
            return true;
        }
        catch (Exception ex)
        {
            Log.Write($"ошибка удаления модели {model.Id}: {ex.Message}");
            return false;
        }
    }
}
