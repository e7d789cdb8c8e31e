/*
 * Every user setting of the program, each a property stored under its own name in the Defaults
 * store (settings.json in the data folder). A setter only changes the store in memory; Flush
 * writes it to disk. The defaults follow the presets of the settings pages: switch on right Ctrl,
 * dictation held on right Alt, translation on Ctrl+Alt+T, auto-switch on with all three triggers.
 */
using System.Runtime.CompilerServices;

namespace Tyrypyry.Core;

public sealed class AppSettings
{
    public static AppSettings Shared { get; } = new();

    /// <summary>
    /// The data folder (settings, word lists, log, history), created on first read. It lies in
    /// the roaming application data; on Linux that folder follows XDG_CONFIG_HOME.
    /// </summary>
    public static string DataDir
    {
        get
        {
            var p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tyrypyry");
            Directory.CreateDirectory(p);
            return p;
        }
    }

    public Defaults Raw { get; }

    private AppSettings() => Raw = new Defaults(Path.Combine(DataDir, "settings.json"));

    public void Flush() => Raw.Save();

    private bool B(bool fallback, [CallerMemberName] string key = "") => Raw.GetBool(key, fallback);
    private int I(int fallback, [CallerMemberName] string key = "") => Raw.GetInt(key, fallback);
    private double D(double fallback, [CallerMemberName] string key = "") => Raw.GetDouble(key, fallback);
    private string S(string fallback, [CallerMemberName] string key = "") => Raw.GetString(key, fallback);
    private ModMask M(ModMask fallback, [CallerMemberName] string key = "") => (ModMask)Raw.GetInt(key, (int)fallback);
    private void Put(bool v, [CallerMemberName] string key = "") => Raw.Set(key, v);
    private void Put(int v, [CallerMemberName] string key = "") => Raw.Set(key, v);
    private void Put(double v, [CallerMemberName] string key = "") => Raw.Set(key, v);
    private void Put(string v, [CallerMemberName] string key = "") => Raw.Set(key, v);
    private void Put(ModMask v, [CallerMemberName] string key = "") => Raw.Set(key, (int)v);

    // ---- языки моделей диктовки ---------------------------------------
    private static string ModelLanguagesKey(string modelId) => "ModelLanguages." + modelId;

    /// <summary>True once the user has set the languages of this model by hand.</summary>
    public bool HasModelLanguages(string modelId) => Raw.Has(ModelLanguagesKey(modelId));

    public string[] ModelLanguages(string modelId, string[] fallback) =>
        HasModelLanguages(modelId) ? Raw.GetStringArray(ModelLanguagesKey(modelId)) : fallback;

    public void SetModelLanguages(string modelId, IEnumerable<string> langs) =>
        Raw.Set(ModelLanguagesKey(modelId), langs.OrderBy(l => l, StringComparer.Ordinal).ToArray());

    // ---- переключение --------------------------------------------------
    public bool AutoEnabled { get => B(true); set => Put(value); }
    public bool LiveFixEnabled { get => B(true); set => Put(value); }
    public bool FixTwoCapitals { get => B(true); set => Put(value); }
    public bool DeveloperMode { get => B(false); set => Put(value); }
    public bool GroupConvert { get => B(false); set => Put(value); }
    public bool TriggerSpace { get => B(true); set => Put(value); }
    public bool TriggerEnter { get => B(true); set => Put(value); }
    public bool TriggerTab { get => B(true); set => Put(value); }
    public bool ArrowsCancel { get => B(true); set => Put(value); }
    public bool SoundEnabled { get => B(true); set => Put(value); }
    /// <summary>"" — no sound, "tyrypyry" — the program's own, otherwise a Windows sound name.</summary>
    public string SoundName { get => S("tyrypyry"); set => Put(value); }
    public double SoundVolume { get => D(0.5); set => Put(value); }
    /// <summary>"" — the default output device.</summary>
    public string SoundDeviceId { get => S(""); set => Put(value); }
    /// <summary>"modkey" | "doubletap" | "combo" | "key".</summary>
    public string HotkeyMode { get => S("modkey"); set => Put(value); }
    /// <summary>-1 for a combo of modifiers alone.</summary>
    public int HotkeyKeyCode { get => I(Vk.RCONTROL); set => Put(value); }
    public ModMask HotkeyModifiers { get => M(ModMask.Ctrl); set => Put(value); }
    public string HotkeyKeyLabel { get => S("Правый Ctrl"); set => Put(value); }

    // ---- исключения -----------------------------------------------------
    public bool RightClickExceptionEnabled { get => B(true); set => Put(value); }
    public bool KeepAbbreviations { get => B(true); set => Put(value); }
    public bool LearnOnUndoEnabled { get => B(true); set => Put(value); }

    // ---- перевод ----------------------------------------------------------
    public bool TranslateEnabled { get => B(true); set => Put(value); }
    public int TranslateHotkeyKeyCode { get => I(Vk.T); set => Put(value); }
    public ModMask TranslateHotkeyModifiers { get => M(ModMask.Ctrl | ModMask.Alt); set => Put(value); }
    public string TranslateHotkeyKeyLabel { get => S("T"); set => Put(value); }
    public bool TranslateSoundEnabled { get => B(true); set => Put(value); }
    public string TranslateSoundName { get => S("tyrypyry"); set => Put(value); }
    public double TranslateSoundVolume { get => D(0.5); set => Put(value); }

    // ---- диктовка -----------------------------------------------------------
    public bool VoiceEnabled { get => B(true); set => Put(value); }
    /// <summary>"modkey" | "key".</summary>
    public string VoiceHotkeyMode { get => S("modkey"); set => Put(value); }
    public int VoiceHotkeyKeyCode { get => I(Vk.RMENU); set => Put(value); }
    public ModMask VoiceHotkeyModifiers { get => M(ModMask.Alt); set => Put(value); }
    public string VoiceHotkeyKeyLabel { get => S("Правый Alt"); set => Put(value); }
    /// <summary>"hold" | "toggle".</summary>
    public string VoiceHoldMode { get => S("hold"); set => Put(value); }
    /// <summary>"auto" | "ru" | "en" | "es" | "pt".</summary>
    public string VoiceLanguage { get => S("auto"); set => Put(value); }
    public bool VoiceLanguageIndependent { get => B(false); set => Put(value); }
    /// <summary>"" — the default microphone.</summary>
    public string VoiceMicUid { get => S(""); set => Put(value); }
    public bool EscCancelsDictation { get => B(true); set => Put(value); }
    public bool VoiceWarmWindow { get => B(true); set => Put(value); }
    public int VoiceWarmSeconds { get => I(30); set => Put(value); }
    public bool VoiceSoundEnabled { get => B(true); set => Put(value); }
    public double VoiceSoundVolume { get => D(0.5); set => Put(value); }
    public string VoiceModel { get => S("gigaam-v4"); set => Put(value); }
    public bool VoiceHistoryEnabled { get => B(true); set => Put(value); }
    /// <summary>How long history entries are kept, in minutes; 0 keeps them forever.</summary>
    public int VoiceHistoryMinutes { get => I(4320); set => Put(value); }
    public bool WindowsVoiceTypingDisabled { get => B(false); set => Put(value); }

    // ---- общие ----------------------------------------------------------------
    /// <summary>"auto" | "ru" | "en".</summary>
    public string Language { get => S("auto"); set => Put(value); }
    /// <summary>"auto" | "light" | "dark".</summary>
    public string Theme { get => S("auto"); set => Put(value); }
    public bool LaunchAtLogin { get => B(false); set => Put(value); }
    public bool RunAsAdmin { get => B(false); set => Put(value); }
    public int RescuedCount { get => I(0); set => Put(value); }
}
