namespace Tyrypyry.Core;

/// <summary>Mirrors the protocol used by <see cref="KeyboardHook"/>; the SettingsWindow
/// hotkey recorder also uses it to suspend the live monitor while the user is
/// capturing a new shortcut.</summary>
public interface IKeyEventHandler
{
    /// <summary>
    /// Key-down is the only raw key callback; submit-hold and double-Esc arrive through the query
    /// pairs below.
    /// </summary>
    void HandleKeyDown(KeyEvent e);

    /// <summary>
    /// Number of the key-down about to be handled; the handler passes it back to
    /// KeyboardHook.TryBeginHold so a hold starts only if nothing was typed since.
    /// </summary>
    void NoteSeq(long seq);

    // Optional long-press on the submit key: when a snippet is pending and the user
    // holds the submit key, force-send the layout-corrected text as a snippet.
    // Implementors that don't support it just return false / no-op.
    bool WantsToHoldSubmit(int vk);
    void HandleHeldSubmit(KeyEvent e);

    // Optional undo for the last snippet-send / send-as-snippet (double Esc).
    bool WantsToUndoSnippet();
    void HandleUndoSnippet();

    void HandleSwitchHotkey();
    void HandleTranslateHotkey();
    void HandleVoiceBegin();
    void HandleVoiceEnd();
    void HandleVoiceCancel();
    void HandleContextReset();

    /// <summary>
    /// Same split as IVoiceService: recording only while held, active also during transcription.
    /// </summary>
    bool VoiceIsRecording { get; }
    bool VoiceIsActive { get; }
}
