namespace Tyrypyry.Core;

/// <summary>
/// Cross-platform contract of hold‑to‑talk dictation (Windows implementation
/// is VoiceController). Begin/End/Cancel are push‑to‑talk lifecycle;
/// IsRecording is true only while the user holds the hotkey (past the press
/// delay) — taps never flip it, so text typed just before a tap is never lost.
/// </summary>
public interface IVoiceService
{
    bool IsRecording { get; }
    bool IsActive { get; }                 // recording OR still transcribing after release
    /// <summary>
    /// Recording starts only past the press delay, so IsRecording can still be false right after
    /// Begin.
    /// </summary>
    void Begin();
    void End();
    void Cancel();
}
