/*
 * The program's log: one text file in the data folder, a timestamped line per Write. When the
 * file grows past about 1 MB it is cut to its newer half, so the log never grows without bound.
 * Open shows the file in the program the shell associates with .log files.
 */
using System.Diagnostics;

namespace Tyrypyry.Core;

public static class Log
{
    /// <summary>Roughly the largest size the file may reach before its older half is dropped.</summary>
    private const long MaxBytes = 1_000_000;

    private static readonly object _gate = new();

    public static string FilePath => Path.Combine(AppSettings.DataDir, "tyrypyry.log");

    /// <summary>Appends one line; a failing write is dropped, so logging never breaks a caller.</summary>
    public static void Write(string msg)
    {
        lock (_gate)
        {
            try
            {
                var path = FilePath;
                var info = new FileInfo(path);
                if (info.Exists && info.Length > MaxBytes)
                {
                    // Keeps the newer half, cut at a line start, so the file stays readable.
                    var text = File.ReadAllText(path);
                    var tail = text[(text.Length / 2)..];
                    int nl = tail.IndexOf('\n');
                    File.WriteAllText(path, nl >= 0 ? tail[(nl + 1)..] : tail);
                }
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {msg}{Environment.NewLine}");
            }
            catch { /* журнал не должен ронять программу */ }
        }
    }

    /// <summary>Opens the log file in its associated program.</summary>
    public static void Open()
    {
        try
        {
            if (!File.Exists(FilePath)) Write("журнал открыт");
            Process.Start(new ProcessStartInfo(FilePath) { UseShellExecute = true });
        }
        catch (Exception ex) { Write($"журнал не открылся: {ex.Message}"); }
    }
}
