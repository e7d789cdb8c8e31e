/*
 * Windows' own voice typing (Win+H), 1.0.20. SetDisabled writes the user's registry settings that
 * turn it off or back on: the voice typing key, the Explorer hotkey H (DisabledHotkeys, in force
 * after signing in again; until then KeyboardHook swallows Win+H) and online speech recognition.
 * RemoveSpeechPacks removes the Windows speech language packs (the Language.Speech capabilities)
 * through an elevated PowerShell and remembers their names, which RemovedPacks lists. Each change
 * returns null or the error text the settings page shows.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

namespace Tyrypyry.Core;

/// Голосовой набор Windows (Win+H): отключение и удаление речевых пакетов.
public static class WindowsVoiceTyping
{
    private const string RemovedKey = "RemovedSpeechPacks";

    /// <summary>Turns Win+H dictation and online speech recognition off (true) or back on (false).</summary>
    public static string? SetDisabled(bool disabled)
    {
        if (!OperatingSystem.IsWindows()) return "Windows only";
        try
        {
            using (var input = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\input\Settings"))
                input.SetValue("IsVoiceTypingKeyEnabled", disabled ? 0 : 1, RegistryValueKind.DWord);
            using (var speech = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Speech_OneCore\Settings\OnlineSpeechPrivacy"))
                speech.SetValue("HasAccepted", disabled ? 0 : 1, RegistryValueKind.DWord);
            using (var explorer = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced"))
            {
                string keys = (explorer.GetValue("DisabledHotkeys") as string ?? "").Replace("H", "");
                if (disabled) keys += "H";
                if (keys.Length > 0) explorer.SetValue("DisabledHotkeys", keys);
                else explorer.DeleteValue("DisabledHotkeys", false);
            }
            AppSettings.Shared.WindowsVoiceTypingDisabled = disabled;
            Log.Write(disabled ? "голосовой набор Windows отключён" : "голосовой набор Windows включён");
            return null;
        }
        catch (Exception ex)
        {
            Log.Write($"голосовой набор Windows не изменён: {ex.Message}");
            return ex.Message;
        }
    }

    /// <summary>The speech packs this program has removed.</summary>
    public static string[] RemovedPacks() => AppSettings.Shared.Raw.GetStringArray(RemovedKey);

    /// <summary>
    /// Removes every installed Language.Speech capability (administrator rights; a reboot finishes
    /// it). Waits for PowerShell, minutes at times: call it off the UI thread, which runs the hook.
    /// </summary>
    public static string? RemoveSpeechPacks()
    {
        if (!OperatingSystem.IsWindows()) return "Windows only";
        string dir = Path.Combine(Path.GetTempPath(), "tyrypyry-speech-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string done = Path.Combine(dir, "removed.txt"), error = Path.Combine(dir, "error.txt");
        string script =
            "$ErrorActionPreference='Stop'; try { " +
            "Get-WindowsCapability -Online -Name 'Language.Speech*' | Where-Object State -eq 'Installed' | ForEach-Object { " +
            $"Remove-WindowsCapability -Online -Name $_.Name | Out-Null; Add-Content -LiteralPath '{done}' $_.Name }} " +
            $"}} catch {{ Set-Content -LiteralPath '{error}' $_.Exception.Message; exit 1 }}";
        try
        {
            using var p = Process.Start(new ProcessStartInfo("powershell.exe",
                "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script)))
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            });
            p?.WaitForExit();
            if (File.Exists(done))
            {
                var removed = RemovedPacks().Union(File.ReadAllLines(done).Where(l => l.Length > 0)).ToArray();
                AppSettings.Shared.Raw.Set(RemovedKey, removed);
                AppSettings.Shared.Flush();
                Log.Write($"речевые пакеты Windows сняты: {removed.Length}");
            }
            if (p?.ExitCode is not (null or 0))
                return File.Exists(error) ? File.ReadAllText(error).Trim() : $"код {p.ExitCode}";
            return null;
        }
        catch (Exception ex)
        {
            Log.Write($"речевые пакеты Windows не сняты: {ex.Message}");
            return ex.Message;
        }
        finally
        {
            try { Directory.Delete(dir, true); } catch { }
        }
    }
}
