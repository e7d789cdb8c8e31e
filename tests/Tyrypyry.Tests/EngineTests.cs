/*
 * Runs the Engine through FakeHost, which passes each key to the field and the handler and logs
 * every request the Engine makes. The tests then check the field text, the layout flag and that
 * log. The constructor resets the shared settings and snippets before each test, and tests that
 * change ExceptionStore put their changes back in finally blocks.
 */
using Tyrypyry.Core;

namespace Tyrypyry.Tests;

/// <summary>The Engine driven by keys as KeyboardHook delivers them, against a stand-in text field.</summary>
public sealed class EngineTests
{
    private readonly FakeHost _h = new();
    private readonly Engine _e;

    public EngineTests()
    {
        // AppSettings.Shared is process-wide, so every flag a test may flip is set back here; the
        // tests that turn AutoEnabled or LiveFixEnabled on or off rely on these starting values.
        var s = AppSettings.Shared;
        s.AutoEnabled = s.FixTwoCapitals = s.TriggerSpace = s.TriggerEnter = s.TriggerTab = true;
        s.ArrowsCancel = s.SoundEnabled = s.LearnOnUndoEnabled = s.KeepAbbreviations = true;
        s.LiveFixEnabled = s.DeveloperMode = s.GroupConvert = false;
        s.HotkeyModifiers = ModMask.Ctrl;
        s.SoundName = "tyrypyry";
        // Exactly one snippet exists, so "!test" and its other-layout spelling are the only
        // expansions the snippet tests can trigger.
        SnippetStore.Shared.SetAll(new Dictionary<string, string> { ["!test"] = "Test passed" });
        _e = new Engine(_h);
    }

    private string Type(string keys)
    {
        _h.Keys(_e, keys);
        return _h.Text.ToString();
    }

    [Theory]
    [InlineData("ghbdtn ", true, "Привет ")]
    [InlineData("ghbdtn ", false, "привет ")]
    [InlineData("vbh ghbdtn\n", true, "Мир привет\n")]
    [InlineData("руддщ\t", true, "Hello\t")]
    [InlineData("привет hello ", true, "привет hello ")]
    [InlineData("ПРивет ", true, "Привет ")]
    [InlineData("GHbdtn ", true, "Привет ")]
    public void FixesWordOnTrigger(string keys, bool readable, string expected)
    {
        // With Readable false, TextBeforeCursor returns null, and the cases show the same keys
        // then come out without the capital: "привет " instead of "Привет ".
        _h.Readable = readable;
        int rescued = AppSettings.Shared.RescuedCount;
        Assert.Equal(expected, Type(keys));
        // The counter and the sound must move only when the output differs from the keys; "привет
        // hello " comes back unchanged, so neither RescuedCount nor the sound call changes.
        bool changed = expected != keys;
        Assert.Equal(changed, AppSettings.Shared.RescuedCount > rescued);
        Assert.Equal(changed, _h.Calls.Contains("sound tyrypyry"));
    }

    [Fact]
    public void CtrlEnterIsHeldAndCtrlReleasedDuringTheFix()
    {
        Type("ghbdtn");
        _h.Press(_e, 0x0D, "", ModMask.Ctrl);
        Assert.Equal("Привет\n", _h.Text.ToString());
        // Typing "ghbdtn" without a trigger logs nothing, so the Ctrl+Enter hold comes first in
        // Calls: Ctrl is released, the layout switched, Enter re-sent with Ctrl, then Ctrl pressed
        // again.
        Assert.Equal(["up Ctrl", "layout ru", "key 0D Ctrl", "down Ctrl"], _h.Calls.Take(4));
    }

    [Fact]
    public void KeyTypedDuringReplacementGoesOutAfterIt()
    {
        // DuringHold fires inside TryBeginHold, so this "d" lands in the held list; ReleaseHold
        // converts it in the now Cyrillic layout, giving "в" after the fixed word, and the next
        // space follows it.
        _h.DuringHold = () => _h.Keys(_e, "d");
        Assert.Equal("Привет в", Type("ghbdtn "));
        Assert.Equal("Привет в ", Type(" "));
    }

    [Theory]
    [InlineData("ghbd", "Прив", "ет ", "Привет ")]
    [InlineData("ghbd", "Прив", "tn ", "Привет ")]
    [InlineData("GHbd", "ПРив", "ет ", "Привет ")]
    [InlineData("GHbd", "ПРив", "tn ", "Привет ")]
    [InlineData("пщщп", "goog", "le/com ", "google.com ")]   // the Russian dot key gives "/" in English
    public void LiveFixConvertsBeginningAndRepairsOldLayoutTail(string start, string live, string rest, string expected)
    {
        AppSettings.Shared.LiveFixEnabled = true;
        Assert.Equal(live, Type(start));
        Assert.Equal(live.HasCyrillic(), _h.Cyrillic);
        Assert.Equal(expected, Type(rest));
    }

    [Fact]
    public void InjectedTextAndLongStringsAreNotSwitched()
    {
        AppSettings.Shared.LiveFixEnabled = true;
        string injected = string.Concat(Enumerable.Repeat("ghbdtnvbh", 5));
        // Each press carries one character with key code 0xE7; FakeHost.Apply types it into the
        // field, and the Engine must leave it unconverted.
        foreach (char c in injected) _h.Press(_e, 0xE7, c.ToString());
        Assert.Equal(injected + " ", Type(" "));
        Assert.False(_h.Cyrillic);
        // Past 40 characters the tail of a live fix is not repaired either.
        Assert.Equal(injected + " прив" + injected + " ", Type("ghbd" + injected + " "));
    }

    [Theory]
    [InlineData("ignored", "ghbdtn ", "ghbdtn ")]
    [InlineData("off", "ghbdtn ", "ghbdtn ")]
    [InlineData("soft", "f ghbdtn ", "f привет ")]
    [InlineData("dev", "ghbdtn ", "ghbdtn ")]
    [InlineData("own", "lf\n", "lf\n")]
    [InlineData("own", "!test ", "!test ")]
    [InlineData("sandbox", "ghbdtn ", "Привет ")]
    public void ExceptionsAndOwnWindowsLeaveWordsAlone(string rule, string keys, string expected)
    {
        var ex = ExceptionStore.Shared;
        _h.Exe = rule switch { "dev" => "code.exe", "own" or "sandbox" => Path.GetFileName(Environment.ProcessPath!), _ => "chat.exe" };
        // Only the sandbox case reports a sandbox in front, and it is the one case where the
        // test's own executable still gets "Привет ".
        _e.SandboxInFront = () => rule == "sandbox";
        if (rule == "ignored") ex.AddIgnored("ghbdtn");
        if (rule is "off" or "soft") ex.SetAppMode("chat.exe", rule);
        AppSettings.Shared.DeveloperMode = rule == "dev";
        try
        {
            Assert.Equal(expected, Type(keys));
        }
        finally
        {
            ex.RemoveIgnored("ghbdtn");
            ex.RemoveApp("chat.exe");
        }
    }

    [Fact]
    public void ArrowRightAfterFixPutsTypedBack()
    {
        Type("ghbdtn ");
        // After the fix, key 0x25 brings back the typed letters and the Latin layout; the Engine
        // sends key 27 without modifiers, which PressKey logs and Apply ignores since it carries
        // no text.
        _h.Press(_e, 0x25);
        Assert.Equal("ghbdtn ", _h.Text.ToString());
        Assert.False(_h.Cyrillic);
        Assert.Contains("key 27 None", _h.Calls);
    }

    [Theory]
    [InlineData("ghbdtn", "", "привет")]
    [InlineData("ghbdtn ", "", "привет ")]
    [InlineData("", "ghbdtn, lheu.", "привет, друг.")]
    public void HotkeyConvertsLastWordOrSelectionAndAgainUndoes(string keys, string selection, string expected)
    {
        AppSettings.Shared.AutoEnabled = false;
        Type(keys);
        // FakeHost needs the selection at the end of Text, so it is appended first; Type then
        // replaces it.
        _h.Text.Append(selection);
        _h.Selection = selection;
        _h.Hotkey(_e);
        Assert.Equal(expected, _h.Text.ToString());
        Assert.True(_h.Cyrillic);
        _h.Hotkey(_e);
        Assert.Equal(keys + selection, _h.Text.ToString());
        Assert.False(_h.Cyrillic);
    }

    [Fact]
    public void HotkeyLetsGoOfHeldModifiersWhileItTypes()
    {
        AppSettings.Shared.AutoEnabled = false;
        AppSettings.Shared.HotkeyModifiers = ModMask.Ctrl | ModMask.Shift;
        Type("ghbdtn");
        _h.Hotkey(_e);
        Assert.Equal("привет", _h.Text.ToString());
        Assert.Equal("up Shift, Ctrl", _h.Calls[0]);
        Assert.Equal("down Shift, Ctrl", _h.Calls[^1]);
    }

    [Fact]
    public void HotkeyWithNothingTypedFlipsLayout()
    {
        _h.Hotkey(_e);
        Assert.True(_h.Cyrillic);
        Assert.Equal("", _h.Text.ToString());
    }

    [Fact]
    public void GroupConvertFixesWholePhrase()
    {
        AppSettings.Shared.AutoEnabled = false;
        AppSettings.Shared.GroupConvert = true;
        Type("ghbdtn vbh");
        _h.Hotkey(_e);
        Assert.Equal("привет мир", _h.Text.ToString());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ThreeUndosTeachWord(bool byBackspace)
    {
        try
        {
            for (int i = 1; i <= 3; i++)
            {
                _h.Text.Clear();
                _e.HandleContextReset();
                Assert.Equal("Привет ", Type("ghbdtn "));
                // Seven backspaces erase the seven characters of "Привет " before the word is
                // typed again in Latin.
                if (byBackspace) Type("\b\b\b\b\b\b\bghbdtn ");
                else _h.Hotkey(_e);
                Assert.Equal("ghbdtn ", _h.Text.ToString());
                // Until the word is learned, Pending lists it with the round number and the number
                // needed.
                if (i < UndoLearner.Needed) Assert.Contains(("ghbdtn", i, UndoLearner.Needed), UndoLearner.Shared.Pending());
            }
            Assert.True(ExceptionStore.Shared.IsLearned("ghbdtn"));
            Assert.DoesNotContain(UndoLearner.Shared.Pending(), p => p.Word == "ghbdtn");
            Assert.Contains(_h.Calls, c => c.StartsWith("banner ") && c.Contains("ghbdtn"));
            // The field still holds the last round's "ghbdtn ", and the learned word now stays as
            // typed.
            Assert.Equal("ghbdtn ghbdtn ", Type("ghbdtn "));
        }
        finally { ExceptionStore.Shared.RemoveLearned("ghbdtn"); }
    }

    [Theory]
    [InlineData("!test ", "Test passed ")]
    [InlineData("!еуые ", "Test passed ")]
    [InlineData("!test\n", "Test passed\n")]
    public void SnippetExpandsInEitherLayoutAndCase(string keys, string expected) =>
        Assert.Equal(expected, Type(keys));

    [Fact]
    public void BackspaceUndoesSnippetOnce()
    {
        Type("!test ");
        // Backspace right after an expansion goes to HandleUndoSnippet instead of the field,
        // bringing back "!test" without its space; the space typed next does not expand it again,
        // but a fresh "!test " does.
        Assert.Equal("!test", Type("\b"));
        Assert.Equal("!test ", Type(" "));
        Assert.Equal("!test Test passed ", Type("!test "));
    }
}
