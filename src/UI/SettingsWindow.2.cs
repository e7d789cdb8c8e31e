/*
 * Builds the settings window in code. A fixed sidebar of radio buttons picks a section, and Show
 * clears the right-hand panel and rebuilds that section by calling one Build method. Each Build
 * method appends controls made by small factory helpers (Card, SwitchRow, ControlRow, ChipsBox,
 * the pickers). Their handlers write straight into the shared AppSettings instance or into
 * singleton stores, and many call Show again so the section is redrawn from the new state.
 * _current remembers the visible section so language changes and reloads can rebuild it, and
 * _switchingSection stops the sidebar's own Checked events from re-entering Show. Settings are
 * flushed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Tyrypyry.Core;
using Tyrypyry.Translate;
using Tyrypyry.Voice;

namespace Tyrypyry.UI.Older;

/// <summary>Окно настроек, разделы слева.</summary>
public sealed class SettingsWindow : Window
{
    /// <summary>
    /// The order of this table is the order of the sidebar rows, and Show relies on entry i
    /// matching sidebar child i. BuildSidebar keeps that true by adding exactly one row per entry,
    /// in order. The glyph is carried in each row's Tag, not its Content, so the row's style
    /// decides how to draw it.
    /// </summary>
    private static readonly (SettingsSection section, string titleKey, string glyph)[] Sections =
    {
        (SettingsSection.Switching, "sec.switching", "⌨"),
        (SettingsSection.Exceptions, "sec.exceptions", "🏷"),
        (SettingsSection.Snippets, "sec.snippets", "✨"),
        (SettingsSection.Translate, "sec.translate", "🌐"),
        (SettingsSection.Voice, "sec.voice", "🎤"),
        (SettingsSection.General, "sec.general", "⚙"),
        (SettingsSection.Privacy, "sec.privacy", "🔒"),
        (SettingsSection.About, "sec.about", "ⓘ"),
    };

    /// <summary>
    /// Opened by the feedback button, by the clickable author line and shown as that line's
    /// tooltip, all in BuildAbout.
    /// </summary>
    private const string AuthorSite = "https://author.example";

    /// <summary>
    /// Every switch, picker and slider in the window writes into this one instance as soon as it
    /// changes. The values are persisted by Flush on close, and also right away by the admin
    /// switch.
    /// </summary>
    private readonly AppSettings _s = AppSettings.Shared;
    private readonly StackPanel _sidebar = new();
    private readonly ScrollViewer _scroll = new();
    private readonly StackPanel _content = new();
    /// <summary>
    /// The section currently shown. OnLanguageChanged and ReloadCurrentSection read it to rebuild
    /// the same section, and BuildSidebar reads it to pre-check the matching row.
    /// </summary>
    private SettingsSection _current;
    /// <summary>
    /// True only while Show checks a sidebar row from code. The row's Checked handler sees it and
    /// returns, so selecting a row from code does not start a second, nested Show.
    /// </summary>
    private bool _switchingSection;

    /// <summary>
    /// Lays out a fixed-width sidebar column and a scrolling content column, then shows the
    /// Switching section. It also wires up saving and unsubscribing for when the window closes.
    /// </summary>
    public SettingsWindow()
    {
        Title = "Тыры-пыры";
        Icon = AppIcons.Window;
        Width = 800;
        Height = 700;
        MinWidth = 760;
        MinHeight = 460;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // FindResource throws if a key is missing, so every style and brush key used in this
        // window must exist in the application's resources.
        Background = (Brush)FindResource("WindowBg");

        var root = new Grid();
        // The sidebar is fixed at 220 pixels wide, and the content column takes all the remaining
        // width.
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var sidebarBorder = new Border { Background = (Brush)FindResource("SidebarBg") };
        sidebarBorder.Child = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _sidebar,
        };
        _sidebar.Margin = new Thickness(0, 12, 0, 12);
        Grid.SetColumn(sidebarBorder, 0);
        root.Children.Add(sidebarBorder);

        _content.Margin = new Thickness(24, 20, 24, 28);
        // The content is capped at 520 pixels and pinned to the left. Because horizontal scrolling
        // is disabled, the content gets a finite width and wrapped text stays within it.
        _content.MaxWidth = 520;
        _content.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        _scroll.Content = _content;
        _scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        _scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Grid.SetColumn(_scroll, 1);
        root.Children.Add(_scroll);

        Content = root;
        WindowTweaks.SuppressAltMenu(this);
        // The sidebar must be built before the first Show, because Show checks the sidebar row at
        // the section's index and skips that step if the row does not exist yet.
        BuildSidebar();
        Show(SettingsSection.Switching);

        Closed += (_, _) =>
        {
            // Writes the settings out once on close, then clears the App's reference to this
            // window.
            _s.Flush();
            (Application.Current as App)?.ForgetSettingsWindow();
        };
        // Language changes raised by the General section through L10n.NotifyLanguageChanged come
        // back here and rebuild both panes, until the window closes.
        L10n.LanguageChanged += OnLanguageChanged;
        // L10n.LanguageChanged is a static event. Unsubscribing on close stops it from rebuilding
        // a closed window and from holding a reference to it.
        Closed += (_, _) => L10n.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Rebuilds the sidebar to get the new section titles, then redraws the current section so its
    /// texts are looked up again in the new language.
    /// </summary>
    private void OnLanguageChanged()
    {
        BuildSidebar();
        Show(_current);
    }

    // MARK: разделы

    /// <summary>Выбрать раздел и показать окно.</summary>
    public void ShowSection(SettingsSection? section)
    {
        // A null section keeps whatever section is already shown. Show(s) is the private section
        // overload, while Show() with no arguments is Window.Show. After that the window is
        // restored from minimized and brought to the front.
        if (section is { } s) Show(s);
        if (!IsVisible) Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        Focus();
    }

    /// <summary>Перерисовать текущий раздел.</summary>
    public void ReloadCurrentSection() => Dispatcher.BeginInvoke(() => Show(_current));

    /// <summary>
    /// Throws away the sidebar rows and recreates them with freshly translated titles. The row
    /// matching _current starts out checked.
    /// </summary>
    private void BuildSidebar()
    {
        _sidebar.Children.Clear();
        foreach (var (section, titleKey, glyph) in Sections)
        {
            // IsChecked is set here, before the Checked handler is attached, so creating the row
            // does not trigger Show.
            var row = new RadioButton
            {
                Content = L10n.T(titleKey),
                Tag = glyph,
                Style = (Style)FindResource("SidebarRow"),
                GroupName = "sections",
                IsChecked = section == _current,
            };
            // Each row captures its own section, so clicking the Privacy row calls
            // Show(SettingsSection.Privacy).
            row.Checked += (_, _) =>
            {
                if (_switchingSection) return;
                Show(section);
            };
            _sidebar.Children.Add(row);
        }
    }

    /// <summary>
    /// Single entry point for redrawing. It records the section, syncs the sidebar selection, and
    /// then rebuilds the whole content panel from current settings.
    /// </summary>
    private void Show(SettingsSection section)
    {
        _current = section;
        _switchingSection = true;
        // FindIndex returns -1 for a section missing from the table. Together with the bounds
        // check, this skips checking a row when there is none to check.
        var index = Array.FindIndex(Sections, x => x.section == section);
        if (index >= 0 && index < _sidebar.Children.Count
            && _sidebar.Children[index] is RadioButton row)
            row.IsChecked = true;
        _switchingSection = false;

        // All previous controls are discarded, so any handlers and progress subscriptions tied to
        // them go away when they unload.
        _content.Children.Clear();
        // Every redraw scrolls back to the top, including a redraw triggered by a switch deep in
        // the section.
        _scroll.ScrollToTop();

        // A section with no case here is left as an empty panel.
        switch (section)
        {
            case SettingsSection.Switching: BuildSwitching(); break;
            case SettingsSection.Exceptions: BuildExceptions(); break;
            case SettingsSection.Snippets: BuildSnippets(); break;
            case SettingsSection.Translate: BuildTranslate(); break;
            case SettingsSection.Voice: BuildVoice(); break;
            case SettingsSection.General: BuildGeneral(); break;
            case SettingsSection.Privacy: BuildPrivacy(); break;
            case SettingsSection.About: BuildAbout(); break;
        }
    }

    /// <summary>
    /// Builds the Switching section: the main switches with the manual hotkey, the trigger keys,
    /// and the sound cue controls.
    /// </summary>
    private void BuildSwitching()
    {
        Add(Heading(L10n.T("switch.title")));
        Add(Sub(L10n.T("switch.sub")));
        Gap(10);

        var picker = new HotkeyPicker(HotkeyPicker.Kind.Switch);
        // When the manual hotkey changes, the section is rebuilt so every row shows the new state.
        picker.Changed += () => Show(SettingsSection.Switching);

        // Built ahead of the card because it depends on AutoEnabled. While auto-switching is on,
        // this row is disabled and shows a different subtitle. The AutoEnabled switch calls Show,
        // so the row is rebuilt with the right state whenever that switch flips.
        var group = SwitchRow(L10n.T("exp.groupConvert"),
            _s.AutoEnabled ? L10n.T("exp.groupConvertAutoOff") : L10n.T("exp.groupConvertSub"),
            _s.GroupConvert, v => _s.GroupConvert = v, enabled: !_s.AutoEnabled);
        Add(Card([
            SwitchRow(L10n.T("switch.auto"), L10n.T("switch.autoSub"), _s.AutoEnabled,
                v => { _s.AutoEnabled = v; Show(SettingsSection.Switching); }),
            SwitchRow(L10n.T("switch.live"), L10n.T("switch.liveSub"), _s.LiveFixEnabled,
                v => _s.LiveFixEnabled = v),
            SwitchRow(L10n.T("switch.caps"), L10n.T("switch.capsSub"), _s.FixTwoCapitals,
                v => _s.FixTwoCapitals = v),
            SwitchRow(L10n.T("switch.dev"), L10n.T("switch.devSub"), _s.DeveloperMode,
                v => _s.DeveloperMode = v),
            ControlRow(L10n.T("switch.manual"), picker),
            group]));
        Gap(8);

        Add(SectionTitle(L10n.T("switch.trig")));
        var keys = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        keys.Children.Add(Check(L10n.T("key.space"), _s.TriggerSpace, v => _s.TriggerSpace = v));
        keys.Children.Add(Check(L10n.T("key.enter"), _s.TriggerEnter, v => _s.TriggerEnter = v));
        keys.Children.Add(Check(L10n.T("key.tab"), _s.TriggerTab, v => _s.TriggerTab = v));
        Add(Card([
            ControlRow(L10n.T("switch.trigAfter"), keys),
            SwitchRow(L10n.T("switch.arrows"), null, _s.ArrowsCancel, v => _s.ArrowsCancel = v)]));
        Gap(8);

        Add(Card([
            SwitchRow(L10n.T("switch.soundOn"), null, _s.SoundEnabled, v => _s.SoundEnabled = v),
            ControlRow(L10n.T("switch.sound"), SoundPicker(_s.SoundName, name =>
            {
                _s.SoundName = name;
                // An empty name is the "no sound" choice from SoundPicker, so a preview plays only
                // when an actual sound was chosen.
                if (name.Length > 0) Sounds.PlayNamed(name, _s.SoundVolume, CueSynth.BoopData);
            })),
            ControlRow(L10n.T("switch.soundVol"), WithPlay(VolumeSlider(_s.SoundVolume, v => _s.SoundVolume = v),
                () => Sounds.PlayNamed(_s.SoundName, _s.SoundVolume, CueSynth.BoopData))),
            ControlRow(L10n.T("menu.output"), OutputPicker())]));
    }

    /// <summary>
    /// Builds the Exceptions section. It has four parts: per-application modes, words never to
    /// convert, words to always convert, and words learned from undos.
    /// </summary>
    private void BuildExceptions()
    {
        Add(Heading(L10n.T("exc.appsTitle")));
        Add(Sub(L10n.T("exc.appsSub")));
        Gap(10);

        // App exceptions are name/mode pairs, listed in case-insensitive order of the executable
        // name.
        var apps = ExceptionStore.Shared.AppModes
            .OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase).ToList();
        // With no app exceptions the card holds a single placeholder line instead of rows.
        if (apps.Count == 0)
            Add(Card([PaddedText(L10n.T("exc.appsEmpty"))]));
        else
            Add(Card(apps.Select(p => AppExceptionRow(p.Key, p.Value)).ToArray()));
        Gap(6);

        // There are two ways to add an app: browse to an .exe file, or pick one from the programs
        // running now.
        var addButton = Button(L10n.T("exc.addApp"), AddExceptionApp);
        var pick = RunningAppsPicker();
        Add(Row(addButton, pick));
        Gap(4);
        Add(Hint(L10n.T("exc.appsHint")));

        Gap(16);
        Add(Heading(L10n.T("exc.title")));
        Add(Sub(L10n.T("exc.sub")));
        Gap(8);

        Add(Card([SwitchRow(L10n.T("exc.rightClickTitle"), L10n.T("exc.rightClickSub"),
            _s.RightClickExceptionEnabled, v => _s.RightClickExceptionEnabled = v)]));
        Gap(8);

        Add(ChipsBox(ExceptionStore.Shared.IgnoredSorted, L10n.T("exc.empty"), word =>
        {
            ExceptionStore.Shared.RemoveIgnored(word);
            Show(SettingsSection.Exceptions);
        }));
        Gap(8);

        var input = new TextBox { Style = (Style)FindResource("Field"), Width = 240 };
        // Enter and the button do the same thing. AddIgnoredWord rejects blank input without a
        // redraw; otherwise its Show replaces this box with a fresh empty one.
        input.KeyDown += (_, e) => { if (e.Key == Key.Enter) { AddIgnoredWord(input.Text); input.Text = ""; } };
        var add = Button(L10n.T("exc.addWord"), () => { AddIgnoredWord(input.Text); input.Text = ""; });
        Add(Row(input, add));
        Gap(4);
        Add(Hint(L10n.T("exc.hint")));

        /* словарь слов, которые нужно переключить принудительно */
        Gap(16);
        Add(Heading(L10n.T("force.title")));
        Add(Sub(L10n.T("force.sub")));
        Gap(8);

        // Same pattern as the ignored list, but it edits the force-swap store.
        Add(ChipsBox(ExceptionStore.Shared.ForceSwapSorted, L10n.T("exc.empty"), word =>
        {
            ExceptionStore.Shared.RemoveForceSwap(word);
            Show(SettingsSection.Exceptions);
        }));
        Gap(8);

        var forceInput = new TextBox { Style = (Style)FindResource("Field"), Width = 240 };
        forceInput.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { AddForceSwapWord(forceInput.Text); forceInput.Text = ""; }
        };
        var forceAdd = Button(L10n.T("exc.addWord"),
            () => { AddForceSwapWord(forceInput.Text); forceInput.Text = ""; });
        Add(Row(forceInput, forceAdd));
        Gap(4);
        Add(Hint(L10n.T("force.hint")));

        Gap(16);
        Add(Card([SwitchRow(L10n.T("learn.title"), L10n.T("learn.sub"),
            _s.LearnOnUndoEnabled, v => _s.LearnOnUndoEnabled = v)]));
        Gap(8);

        Add(ChipsBox(ExceptionStore.Shared.LearnedSorted, L10n.T("learn.empty"), word =>
        {
            ExceptionStore.Shared.RemoveLearned(word);
            Show(SettingsSection.Exceptions);
        }));

        // Words that are being learned but have not yet reached their threshold. Each one is shown
        // with its wrong form, its current count and the threshold it needs to reach.
        var pending = UndoLearner.Shared.Pending();
        if (pending.Count > 0)
        {
            Gap(6);
            Add(Hint(L10n.T("learn.pending") + "  " + string.Join(";  ", pending
                .Select(p => string.Format(L10n.T("learn.pendingItem"), p.Wrong, p.Count, p.Threshold)))));
        }
        Gap(6);
        // Clearing learned words empties only that list. The section is then redrawn to show the
        // empty state.
        Add(Row(Button(L10n.T("learn.clear"), () =>
        {
            ExceptionStore.Shared.ClearLearned();
            Show(SettingsSection.Exceptions);
        })));
        Gap(4);
        Add(Hint(L10n.T("learn.hint")));

        Gap(12);
        Add(SectionTitle(L10n.T("exc.builtinTitle")));
        Add(Hint(L10n.T("exc.builtinBody")));
    }

    /// <summary>
    /// Surrounding whitespace is trimmed. A word that is empty after trimming is ignored, with no
    /// redraw.
    /// </summary>
    private void AddIgnoredWord(string text)
    {
        var word = text.Trim();
        if (word.Length == 0) return;
        ExceptionStore.Shared.AddIgnored(word);
        Show(SettingsSection.Exceptions);
    }

    /// <summary>
    /// Same trimming and empty check as AddIgnoredWord, but the word goes to the force-swap list.
    /// </summary>
    private void AddForceSwapWord(string text)
    {
        var word = text.Trim();
        if (word.Length == 0) return;
        ExceptionStore.Shared.AddForceSwap(word);
        Show(SettingsSection.Exceptions);
    }

    /// <summary>Одна строка раздела «Исключения по приложениям».</summary>
    private FrameworkElement AppExceptionRow(string exeName, string mode)
    {
        // One row per app: the exe name, a two-state mode picker and a remove button laid out in
        // three grid columns.
        var title = new TextBlock
        {
            Text = exeName,
            Style = (Style)FindResource("RowTitleText"),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };

        var modes = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 110, Width = 110 };
        modes.Items.Add(L10n.T("exc.off"));
        modes.Items.Add(L10n.T("exc.soft"));
        // Only the stored value "soft" selects the second item. Any other stored mode is shown as
        // off.
        modes.SelectedIndex = mode == "soft" ? 1 : 0;
        // A mode change is saved straight to the store without redrawing, because the picker
        // already shows the new value.
        modes.SelectionChanged += (_, _) =>
            ExceptionStore.Shared.SetAppMode(exeName, modes.SelectedIndex == 1
                ? "soft" : "off");

        var remove = new Button { Style = (Style)FindResource("IconButton"), Margin = new Thickness(10, 0, 0, 0) };
        remove.Click += (_, _) =>
        {
            // Removing an app changes the list itself, so the section is redrawn to drop the row.
            ExceptionStore.Shared.RemoveApp(exeName);
            Show(SettingsSection.Exceptions);
        };

        var grid = new Grid { Margin = new Thickness(14, 8, 12, 8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(title, 0);
        Grid.SetColumn(modes, 1);
        Grid.SetColumn(remove, 2);
        grid.Children.Add(title);
        grid.Children.Add(modes);
        grid.Children.Add(remove);
        return grid;
    }

    /// <summary>
    /// Lets the user browse for an .exe and adds it with mode "off". Only the file name is kept, so
    /// a path ending in \Foo\foo.exe is stored as foo.exe.
    /// </summary>
    private void AddExceptionApp()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Программы (*.exe)|*.exe",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        };
        // ShowDialog returns a nullable bool. Cancel or close gives false or null, and the method
        // stops.
        if (dialog.ShowDialog(this) != true) return;
        var name = Path.GetFileName(dialog.FileName);
        if (name.Length == 0) return;
        ExceptionStore.Shared.SetAppMode(name, "off");
        Show(SettingsSection.Exceptions);
    }

    /// <summary>Выбор из сейчас запущенных программ — им можно не гадать про точное имя файла.</summary>
    private ComboBox RunningAppsPicker()
    {
        // Index 0 is a prompt item, not a program. Picking it does nothing.
        var pick = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 200 };
        pick.Items.Add(L10n.T("exc.fromRunning"));
        // Only processes that have a main window are listed. ProcessName has no extension, so
        // ".exe" is appended to match the names stored by AddExceptionApp. Duplicates are removed
        // case-insensitively, and this program itself is left out. The list is a snapshot taken
        // when the section is built.
        var names = Process.GetProcesses()
            .Where(p => p.MainWindowHandle != IntPtr.Zero && p.ProcessName.Length > 0)
            .Select(p => p.ProcessName + ".exe")
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(n => !n.Equals("Tyrypyry.exe", StringComparison.OrdinalIgnoreCase))
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();
        foreach (var name in names) pick.Items.Add(name);
        pick.SelectedIndex = 0;
        pick.SelectionChanged += (_, _) =>
        {
            // Ignores the prompt item (index 0) and a cleared selection (-1).
            if (pick.SelectedIndex <= 0) return;
            // The picked name is added with mode "off". The redraw then rebuilds this picker, so
            // it shows the prompt again.
            ExceptionStore.Shared.SetAppMode((string)pick.SelectedItem, "off");
            Show(SettingsSection.Exceptions);
        };
        return pick;
    }

    /// <summary>
    /// The snippet list and its editing are handled entirely by SnippetsEditor. This method only
    /// surrounds it with a heading and hints.
    /// </summary>
    private void BuildSnippets()
    {
        Add(Heading(L10n.T("snip.title")));
        Add(Sub(L10n.T("snip.sub")));
        Gap(10);

        var list = new SnippetsEditor();
        Add(list);
        Gap(6);
        Add(Hint(L10n.T("snip.hint")));
    }

    /// <summary>
    /// Builds the Translate section: the on/off switch with its hotkey, the sound cue controls, and
    /// the card for the translation model pack.
    /// </summary>
    private void BuildTranslate()
    {
        Add(Heading(L10n.T("tr.title")));
        Add(Sub(L10n.T("tr.sub")));
        Gap(10);

        Add(Card([
            SwitchRow(L10n.T("tr.enabled"), L10n.T("tr.enabledSub"), _s.TranslateEnabled,
                v => _s.TranslateEnabled = v),
            ControlRow(L10n.T("tr.hotkey"), new HotkeyPicker(HotkeyPicker.Kind.Translate))]));
        Gap(8);

        Add(Card([
            SwitchRow(L10n.T("tr.sound"), null, _s.TranslateSoundEnabled, v => _s.TranslateSoundEnabled = v),
            ControlRow(L10n.T("switch.sound"), SoundPicker(_s.TranslateSoundName, name =>
            {
                _s.TranslateSoundName = name;
                if (name.Length > 0)
                    Sounds.PlayNamed(name, _s.TranslateSoundVolume, CueSynth.TranslateData);
            }, ownSoundLabel: L10n.T("sound.tyrypyryTr"))),
            ControlRow(L10n.T("tr.soundVol"), WithPlay(VolumeSlider(_s.TranslateSoundVolume, v => _s.TranslateSoundVolume = v),
                () => Sounds.PlayNamed(_s.TranslateSoundName, _s.TranslateSoundVolume, CueSynth.TranslateData)))]));
        Gap(8);

        Add(SectionTitle(L10n.T("tr.packTitle")));
        Add(TranslationPackCard());
        Gap(6);
        Add(Hint(L10n.T("tr.how")));
    }

    /// <summary>Пакет моделей перевода и его скачивание с прогрессом.</summary>
    private FrameworkElement TranslationPackCard()
    {
        // The installed state is read once, when the card is built. Every later change (download,
        // delete, finish) redraws the section to rebuild the card.
        var installed = TranslationModels.AllInstalled();

        var name = new TextBlock { Text = L10n.T("tr.packName"), Style = (Style)FindResource("RowTitleText") };
        var note = new TextBlock
        {
            Text = installed
                ? $"{L10n.T("tr.installed")}  ·  {TranslationModels.DiskSize() / 1024 / 1024} МБ"
                : L10n.T("tr.notInstalled"),
            Style = (Style)FindResource("RowSubText"),
        };
        if (installed) note.Foreground = (Brush)FindResource("Accent");

        var bar = new ProgressBar { Height = 4, Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };

        Button action;
        // A running download takes priority over the installed state. The card then shows live
        // progress and a cancel button.
        if (TranslationModels.IsDownloading)
        {
            note.Text = L10n.T("tr.downloading");
            FollowProgress(bar, TranslationModels.Progress,
                h => TranslationModels.ProgressChanged += h,
                h => TranslationModels.ProgressChanged -= h);
            action = new Button { Style = (Style)FindResource("SoftButton"), Content = L10n.T("common.cancel") };
            // The button is disabled at once so a second click cannot send another Cancel. The
            // download task's own handler then does the redraw.
            action.Click += (_, _) => { action.IsEnabled = false; TranslationModels.Cancel(); };
        }
        else
        {
            // The handler below acts on this snapshot. So a button built as "delete" always
            // deletes, even if the state has changed since.
            bool ok = installed;
            action = new Button
            {
                Style = (Style)FindResource(ok ? "SoftButton" : "AccentButton"),
                Content = ok ? L10n.T("tr.delete") : L10n.T("tr.download"),
            };
            action.Click += async (_, _) =>
            {
                if (ok) { TranslationModels.DeleteAll(); Show(SettingsSection.Translate); return; }
                // Guards against a second click that arrives before the redraw replaces this
                // button.
                if (TranslationModels.IsDownloading) return;
                // The download task is started first. The section is then redrawn right away, so
                // it switches to the downloading layout while the task runs.
                var task = TranslationModels.DownloadAllAsync(_ => { });
                Show(SettingsSection.Translate);
                var loaded = await task;
                // After the task ends the section is redrawn again. A failure that was not a user
                // cancel also shows a four-second banner.
                Show(SettingsSection.Translate);
                if (!loaded && !TranslationModels.LastCancelled)
                    Banner.Show("Тыры-пыры", L10n.T("tr.notInstalled"), 4);
            };
        }

        var info = new StackPanel();
        info.Children.Add(name);
        info.Children.Add(note);
        var grid = new Grid { Margin = new Thickness(14, 10, 14, 10) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(info, 0);
        Grid.SetColumn(action, 1);
        grid.Children.Add(info);
        grid.Children.Add(action);

        // Строка прогресса внутри карточки, под строкой с кнопкой.
        var body = new StackPanel();
        body.Children.Add(grid);
        body.Children.Add(bar);
        return Card([body]);
    }

    /// <summary>
    /// Builds the Voice section: dictation settings, a row for each speech model, and the history
    /// and retention controls.
    /// </summary>
    private void BuildVoice()
    {
        Add(Heading(L10n.T("voice.title")));
        Add(Sub(L10n.T("voice.sub")));
        Gap(10);

        var mode = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        mode.Items.Add(L10n.T("voice.modeHold"));
        mode.Items.Add(L10n.T("voice.modeToggle"));
        // Only the stored value "toggle" selects the second mode. Anything else is shown and saved
        // as "hold".
        mode.SelectedIndex = _s.VoiceHoldMode == "toggle" ? 1 : 0;
        mode.SelectionChanged += (_, _) =>
            _s.VoiceHoldMode = mode.SelectedIndex == 1 ? "toggle" : "hold";

        var lang = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        lang.Items.Add(L10n.T("voice.langAuto"));
        lang.Items.Add("Русский");
        lang.Items.Add("English");
        lang.Items.Add("Español");
        lang.Items.Add("Português");
        // The stored language code maps to a picker index. An unknown or "auto" code falls back to
        // index 0, which writes back as "auto".
        lang.SelectedIndex = _s.VoiceLanguage switch
        {
            "ru" => 1, "en" => 2, "es" => 3, "pt" => 4, _ => 0,
        };
        lang.SelectionChanged += (_, _) => _s.VoiceLanguage = lang.SelectedIndex switch
        {
            1 => "ru", 2 => "en", 3 => "es", 4 => "pt", _ => "auto",
        };
        // The language picker is enabled only while the language-independent switch is on. That
        // switch updates it live, without a redraw.
        lang.IsEnabled = _s.VoiceLanguageIndependent;

        var mic = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 220, Width = 220 };
        mic.Items.Add(L10n.T("voice.micSystem"));
        var devices = AudioDevices.Inputs();
        foreach (var d in devices) mic.Items.Add(d.Name);
        // Index 0 means the system default device and is stored as an empty id. A saved id maps to
        // found + 1, and a saved device that is no longer present falls back to 0.
        var found = devices.FindIndex(d => d.Id == _s.VoiceMicUid);
        mic.SelectedIndex = found >= 0 ? found + 1 : 0;
        mic.SelectionChanged += (_, _) =>
            _s.VoiceMicUid = mic.SelectedIndex > 0 ? devices[mic.SelectedIndex - 1].Id : "";

        var warm = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 120, Width = 120 };
        // Warm-window durations in seconds. A stored value not in this list, for example 45,
        // displays as the first option (15) but is not overwritten until the user picks one.
        int[] warmOptions = { 15, 30, 60, 300 };
        foreach (var value in warmOptions) warm.Items.Add(L10n.WarmDurTitle(value));
        warm.SelectedIndex = Math.Max(0, Array.IndexOf(warmOptions, _s.VoiceWarmSeconds));
        warm.SelectionChanged += (_, _) =>
        {
            if (warm.SelectedIndex >= 0) _s.VoiceWarmSeconds = warmOptions[warm.SelectedIndex];
        };

        Add(Card([
            SwitchRow(L10n.T("voice.on"), null, _s.VoiceEnabled, v => _s.VoiceEnabled = v),
            ControlRow(L10n.T("voice.hotkey"), new HotkeyPicker(HotkeyPicker.Kind.Voice)),
            ControlRow(L10n.T("voice.mode"), mode),
            SwitchRow(L10n.T("voice.langIndependent"), L10n.T("voice.langIndependentSub"),
                _s.VoiceLanguageIndependent,
                v =>
                {
                    _s.VoiceLanguageIndependent = v;
                    lang.IsEnabled = v;
                    // After the switch flips, the voice controller is told to preload.
                    VoiceController.Shared.Preload();
                }),
            ControlRow(L10n.T("voice.lang"), lang),
            ControlRow(L10n.T("voice.mic"), mic),
            ButtonsRow(Button(L10n.T("voice.micSettings"), AudioDevices.OpenSoundSettings)),
            SwitchRow(L10n.T("voice.escCancel"), null, _s.EscCancelsDictation, v => _s.EscCancelsDictation = v),
            SwitchRow(L10n.T("voice.warm"), L10n.T("voice.warmSub"), _s.VoiceWarmWindow, v => _s.VoiceWarmWindow = v),
            ControlRow(L10n.T("voice.warmDur"), warm),
            SwitchRow(L10n.T("voice.sound"), null, _s.VoiceSoundEnabled, v => _s.VoiceSoundEnabled = v),
            ControlRow(L10n.T("voice.soundVol"), WithPlay(VolumeSlider(_s.VoiceSoundVolume, v => _s.VoiceSoundVolume = v),
                () => Sounds.Play(CueSynth.StartData, _s.VoiceSoundVolume)))]));
        Gap(10);

        // Модели
        Add(SectionTitle(L10n.T("voice.modelsTitle")));
        // One row per model in the catalog, each built by ModelRow.
        Add(Card(ModelCatalog.All.Select(ModelRow).ToArray()));
        Gap(4);
        Add(Hint(L10n.T("voice.modelsNote")));
        Gap(4);
        Add(Hint(L10n.T("voice.gaNote")));

        var retention = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 160, Width = 160 };
        // Retention periods in minutes: 60 is one hour, 480 is eight hours, 4320 is three days,
        // 10080 is seven days and 43200 is thirty days. 0 is the "forever" entry.
        var retOptions = new[] { (60, L10n.T("voice.ret60")), (480, L10n.T("voice.ret480")),
            (4320, L10n.T("voice.ret3")), (10080, L10n.T("voice.ret7")), (43200, L10n.T("voice.ret30")),
            (0, L10n.T("voice.retForever")) };
        foreach (var (_, name) in retOptions) retention.Items.Add(name);
        // A stored value not in the table shows the first option, one hour.
        retention.SelectedIndex = Math.Max(0, Array.FindIndex(retOptions, o => o.Item1 == _s.VoiceHistoryMinutes));
        retention.SelectionChanged += (_, _) =>
        {
            if (retention.SelectedIndex < 0) return;
            _s.VoiceHistoryMinutes = retOptions[retention.SelectedIndex].Item1;
            // The new retention is applied to the existing history right away, not only to new
            // entries.
            VoiceHistory.Shared.ApplyRetention();
        };

        Gap(10);
        Add(Card([
            SwitchRow(L10n.T("voice.history"), L10n.T("voice.historySub"), _s.VoiceHistoryEnabled,
                v => _s.VoiceHistoryEnabled = v),
            ControlRow(L10n.T("voice.retention"), retention),
            ButtonsRow(
                Button(L10n.T("voice.showHistory"), () => (Application.Current as App)?.ShowVoiceHistory()),
                Button(L10n.T("voice.histClear"), () => VoiceHistory.Shared.Clear()),
                Button(L10n.T("voice.log"), Log.Open))]));
        Gap(4);
        Add(Hint(L10n.T("voice.logHint")));
        Gap(4);
        Add(Hint(L10n.T("voice.foot")));
    }

    /// <summary>
    /// Builds a model row in one of three states: downloading (progress bar and cancel), not
    /// installed (download), or installed (use, if not active, and delete).
    /// </summary>
    private FrameworkElement ModelRow(SpeechModel model)
    {
        var installed = model.IsInstalled();
        var active = ModelCatalog.Active().Id == model.Id;
        // Only one model is downloaded at a time, and DownloadingId tells which one.
        var loading = ModelDownloader.Shared.DownloadingId == model.Id;

        var name = new TextBlock { Text = model.DisplayName, Style = (Style)FindResource("RowTitleText") };
        var note = new TextBlock
        {
            Text = installed
                ? $"{model.Note}  ·  {model.DiskSize() / 1024 / 1024} МБ  ·  {L10n.T("voice.installed")}"
                  + (active ? "  ·  " + L10n.T("voice.active") : "")
                : $"{model.Note}  ·  {model.SizeText}" + (loading ? "  ·  " + L10n.T("voice.downloading") : ""),
            Style = (Style)FindResource("RowSubText"),
        };
        if (active) note.Foreground = (Brush)FindResource("Accent");

        var progress = new ProgressBar
        {
            Height = 4, Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed,
        };

        var actions = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        if (loading)
        {
            FollowProgress(progress, ModelDownloader.Shared.Progress,
                h => ModelDownloader.Shared.ProgressChanged += h,
                h => ModelDownloader.Shared.ProgressChanged -= h);
            var cancel = new Button { Content = L10n.T("common.cancel"), Style = (Style)FindResource("SoftButton") };
            cancel.Click += (_, _) =>
            {
                cancel.IsEnabled = false;                 // не нажать дважды
                ModelDownloader.Shared.Cancel();
            };
            actions.Children.Add(cancel);
        }
        else if (!installed)
        {
            var download = new Button
            {
                Content = L10n.T("voice.download"), Style = (Style)FindResource("AccentButton"),
                IsEnabled = !ModelDownloader.Shared.IsDownloading,
            };
            download.Click += async (_, _) =>
            {
                if (ModelDownloader.Shared.IsDownloading) return;  // запасной замок
                // The task is started before the redraw, so the rebuilt section already shows this
                // model as downloading.
                var task = ModelDownloader.Shared.DownloadAsync(model, _ => { });
                Show(SettingsSection.Voice);
                var ok = await task;
                // A model that finishes downloading becomes the selected one if the currently
                // selected model is not installed.
                if (ok && !ModelCatalog.Active().IsInstalled()) _s.VoiceModel = model.Id;
                Show(SettingsSection.Voice);
                if (!ok && !ModelDownloader.Shared.LastCancelled)
                    Banner.Show("Тыры-пыры", L10n.T("voice.downloadFailed"), 4);
            };
            actions.Children.Add(download);
        }
        else
        {
            if (!active)
            {
                var use = new Button { Content = L10n.T("voice.use"), Style = (Style)FindResource("SoftButton") };
                // Selecting a model saves its id, unloads the speech engine and redraws, so the
                // new model shows as active.
                use.Click += (_, _) => { _s.VoiceModel = model.Id; SpeechEngine.Shared.Unload(); Show(SettingsSection.Voice); };
                actions.Children.Add(use);
            }
            var delete = new Button { Content = L10n.T("voice.delete"), Style = (Style)FindResource("SoftButton"), Margin = new Thickness(8, 0, 0, 0) };
            delete.Click += (_, _) =>
            {
                // MessageBox.Show takes the text first and the caption second. Here the formatted
                // prompt with the model name is the caption, and the detail text is the body.
                var answer = MessageBox.Show(L10n.T("voice.delConfirmSub"),
                    string.Format(L10n.T("voice.delConfirm"), model.DisplayName),
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (answer != MessageBoxResult.OK) return;
                // The engine is unloaded before the model's files are deleted.
                SpeechEngine.Shared.Unload();
                ModelDownloader.Delete(model);
                // If the deleted model was selected, the setting falls back to the first installed
                // model. If none is installed, it falls back to the GigaAmPunct catalog entry.
                if (_s.VoiceModel == model.Id)
                    _s.VoiceModel = ModelCatalog.Installed().FirstOrDefault()?.Id ?? ModelCatalog.GigaAmPunct.Id;
                Show(SettingsSection.Voice);
            };
            actions.Children.Add(delete);
        }

        var info = new StackPanel();
        info.Children.Add(name);
        info.Children.Add(note);

        var grid = new Grid { Margin = new Thickness(14, 10, 14, 10) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(info, 0);
        Grid.SetColumn(actions, 1);
        grid.Children.Add(info);
        grid.Children.Add(actions);

        var stack = new StackPanel();
        stack.Children.Add(grid);
        stack.Children.Add(progress);
        return stack;
    }

    // MARK: Основное

    private void BuildGeneral()
    {
        // Builds the General section: interface language, launch at login, and a card about
        // administrator rights and microphone privacy.
        Add(Heading(L10n.T("gen.title")));
        Add(Sub(L10n.T("gen.sub")));
        Gap(10);

        var language = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        language.Items.Add(L10n.T("lang.auto"));
        language.Items.Add(L10n.T("lang.ru"));
        language.Items.Add(L10n.T("lang.en"));
        language.SelectedIndex = _s.Language switch { "ru" => 1, "en" => 2, _ => 0 };
        language.SelectionChanged += (_, _) =>
        {
            // Saving the language and then notifying causes OnLanguageChanged to rebuild the
            // sidebar and this section in the new language.
            _s.Language = language.SelectedIndex switch { 1 => "ru", 2 => "en", _ => "auto" };
            L10n.NotifyLanguageChanged();
        };

        Add(Card([
            ControlRow(L10n.T("priv.lang"), language),
            SwitchRow(L10n.T("switch.login"), null, _s.LaunchAtLogin, v => _s.LaunchAtLogin = v)]));

        // MARK: Доступ (права, без которых часть возможностей бесполезна)

        Gap(10);
        Add(SectionTitle(L10n.T("gen.access")));

        // Read once per build. The state text and the restart button below depend on it.
        var elevated = Autostart.IsElevated;
        var state = new TextBlock
        {
            Text = elevated ? L10n.T("gen.adminNow") : L10n.T("gen.adminNot"),
            Style = (Style)FindResource("RowSubText"),
            Margin = new Thickness(14, 0, 14, 10),
        };
        if (elevated) state.Foreground = (Brush)FindResource("Accent");

        var rows = new List<FrameworkElement>
        {
            SwitchRow(L10n.T("gen.admin"), L10n.T("gen.adminSub"), _s.RunAsAdmin, v =>
            {
                _s.RunAsAdmin = v;
                // Flushed at once so the setting is already on disk if the app is relaunched with
                // elevation right after.
                _s.Flush();
                // A relaunch is offered only when the switch is turned on, the process is not
                // elevated yet, and the user confirms with OK. In every case the section is
                // redrawn afterwards.
                if (v && !Autostart.IsElevated
                      && MessageBox.Show(L10n.T("gen.adminRestartAsk"), "Тыры-пыры", MessageBoxButton.OKCancel,
                          MessageBoxImage.Question) == MessageBoxResult.OK)
                    (Application.Current as App)?.RelaunchAsAdmin();
                Show(SettingsSection.General);
            }),
            state,
        };
        // The explicit restart-as-admin button appears only while the process is not elevated.
        if (!elevated)
            rows.Add(ButtonsRow(AccentButton(L10n.T("gen.adminRestart"),
                () => (Application.Current as App)?.RelaunchAsAdmin())));

        rows.Add(ButtonsRow(
            Button(L10n.T("gen.mic"), AudioDevices.OpenMicrophonePrivacy),
            Button(L10n.T("gen.log"), Log.Open)));
        Add(Card(rows));
        Gap(4);
        Add(Hint(L10n.T("gen.accessHint")));
        Gap(4);
        Add(Hint(L10n.T("gen.micHint")));
    }

    /// <summary>
    /// Static text only; this section has no settings controls.
    /// </summary>
    private void BuildPrivacy()
    {
        Add(Heading(L10n.T("priv.title")));
        Add(Sub(L10n.T("priv.body")));
        Gap(6);
        Add(Sub(L10n.T("priv.body2")));
        Gap(10);
        Add(Hint(L10n.T("priv.foot")));
    }

    /// <summary>
    /// Builds the About section from text blocks plus a card with the version, author link,
    /// license, rescue count and help buttons.
    /// </summary>
    private void BuildAbout()
    {
        // Shows major.minor.build. If the assembly has no version, it shows "0.0.0".
        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

        Add(Heading(L10n.T("about.title")));
        Add(Sub(L10n.T("about.tagline")));
        Gap(12);

        Add(SectionTitle(L10n.T("about.whatTitle")));
        Add(Sub(L10n.T("about.what")));
        Gap(10);

        Add(SectionTitle(L10n.T("about.canTitle")));
        Add(Sub(L10n.T("about.can")));
        Gap(10);

        Add(SectionTitle(L10n.T("about.nuanceTitle")));
        Add(Sub(L10n.T("about.nuance")));
        Gap(12);

        Add(SectionTitle(L10n.T("about.fbTitle")));
        Add(Sub(L10n.T("about.fbBody")));
        Gap(6);
        Add(Card([ButtonsRow(
            Button(L10n.T("about.fbBtn"), () => OpenUrl(AuthorSite)),
            Button(L10n.T("about.source"), () => OpenUrl("https://code.example/tyrypyry")))]));
        Gap(12);

        var versionValue = new TextBlock
        {
            Text = version,
            Style = (Style)FindResource("RowTitleText"),
            Foreground = (Brush)FindResource("TextSecondary"),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = "🐾",
        };
        // Лапка на версии: если CueSynth решит, что пора, — мяукнет.
        versionValue.MouseLeftButtonUp += (_, _) => { if (CueSynth.VersionTap()) Sounds.Play(CueSynth.MeowData, 0.7); };
        var author = new TextBlock
        {
            Text = "Автор · author.example",
            Style = (Style)FindResource("RowTitleText"),
            Foreground = (Brush)FindResource("Accent"),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = AuthorSite,
        };
        author.MouseLeftButtonUp += (_, _) => OpenUrl(AuthorSite);

        Add(Card([
            ControlRow(L10n.T("about.version"), versionValue),
            ControlRow(L10n.T("about.author"), author),
            ControlRow(L10n.T("about.license"), ValueText(L10n.T("about.licenseVal"))),
            ControlRow(L10n.T("about.rescued"), ValueText(RescuedDisplay())),
            ButtonsRow(
                Button(L10n.T("about.whatsNew"), ShowWhatsNew),
                Button(L10n.T("about.welcome"), () => (Application.Current as App)?.ShowWelcome()))]));
        Gap(6);
        Add(Hint(L10n.T("about.disclaimer")));
        Gap(8);
        Add(Hint(L10n.T("about.foot")));
        Gap(4);
        Add(Hint(L10n.T("about.credits")));
    }

    /// <summary>Число спасённых для показа в разделе «О программе».</summary>
    private string RescuedDisplay()
    {
        // A count of zero or less shows a placeholder, in Russian only when the interface language
        // is Russian. Positive counts always use Russian grouping, so 12345 shows as 12 345.
        var count = _s.RescuedCount;
        if (count <= 0) return L10n.Current != SupportedLanguage.Ru ? "none yet 🥚" : "пока ни одной 🥚";
        return count.ToString("N0", CultureInfo.GetCultureInfo("ru-RU"));
    }

    /// <summary>«Что нового» из встроенного журнала.</summary>
    private void ShowWhatsNew()
    {
        // Lists the releases in the order Changelog.Releases gives them. Each release is a version
        // line followed by bulleted lines in the current interface language (Russian or English),
        // with a blank line between releases.
        var text = new StringBuilder();
        foreach (var release in Changelog.Releases)
        {
            text.AppendLine($"v{release.Version}");
            foreach (var line in L10n.Current == SupportedLanguage.Ru ? release.Ru : release.En)
                text.AppendLine("   •  " + line);
            text.AppendLine();
        }

        var window = new Window
        {
            Title = L10n.T("about.whatsNew"),
            Width = 520,
            Height = 560,
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = (Brush)FindResource("WindowBg"),
        };
        window.Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(22, 18, 22, 18),
            Content = new TextBlock
            {
                Text = text.ToString(),
                Style = (Style)FindResource("SubText"),
                TextWrapping = TextWrapping.Wrap,
            },
        };
        // The changelog window is modal and owned by this window, so it centers over it and blocks
        // it until closed.
        window.ShowDialog();
    }

    private static void OpenUrl(string url)
    {
        // UseShellExecute hands the URL to the shell, so it opens in the default browser. A
        // failure is only logged, never thrown to the caller.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception e) { Log.Write("открытие ссылки: " + e.Message); }
    }

    // MARK: Строительные блоки

    private void Add(UIElement element) => _content.Children.Add(element);
    /// <summary>
    /// Spacing is an empty Border of the given height, added as its own child of the content panel.
    /// </summary>
    private void Gap(double height) => _content.Children.Add(new Border { Height = height });

    private TextBlock Heading(string t) => new() { Text = t, Style = (Style)FindResource("TitleText") };
    private TextBlock Sub(string t) => new() { Text = t, Style = (Style)FindResource("SubText") };
    private TextBlock Hint(string t) => new() { Text = t, Style = (Style)FindResource("HintText") };
    private TextBlock SectionTitle(string t) => new() { Text = t, Style = (Style)FindResource("SectionTitleText") };
    private TextBlock ValueText(string t) => new()
    {
        Text = t, Style = (Style)FindResource("RowTitleText"), Foreground = (Brush)FindResource("TextSecondary"),
    };
    private FrameworkElement PaddedText(string t) => new TextBlock
    {
        Text = t, Style = (Style)FindResource("RowSubText"), Margin = new Thickness(14, 10, 14, 10),
    };

    /// <summary>Карточка с «волосками»-разделителями между строками.</summary>
    private Border Card(IReadOnlyList<FrameworkElement> rows)
    {
        // Adds a hairline separator before every row except the first, so three rows give five
        // children.
        var stack = new StackPanel();
        for (var i = 0; i < rows.Count; i++)
        {
            if (i > 0) stack.Children.Add(new Border { Style = (Style)FindResource("Hairline") });
            stack.Children.Add(rows[i]);
        }
        return new Border { Style = (Style)FindResource("Card"), Child = stack };
    }

    /// <summary>
    /// Builds a labeled row with a switch on the right. onChange runs on every Checked and
    /// Unchecked event.
    /// </summary>
    private FrameworkElement SwitchRow(string title, string? subtitle, bool value,
        Action<bool> onChange, bool enabled = true)
    {
        // IsChecked is set before the handlers are attached, so the initial value does not call
        // onChange. A disabled switch also dims its label text through LabeledRow.
        var toggle = new ToggleButton
        {
            Style = (Style)FindResource("Switch"),
            IsChecked = value, IsEnabled = enabled, Margin = new Thickness(12, 0, 0, 0),
        };
        toggle.Checked += (_, _) => onChange(true);
        toggle.Unchecked += (_, _) => onChange(false);
        return LabeledRow(title, subtitle, toggle, enabled);
    }

    private FrameworkElement ControlRow(string title, FrameworkElement control)
    {
        // Overwrites any margin or vertical alignment the caller set on the control, to match
        // switch rows.
        control.Margin = new Thickness(12, 0, 0, 0);
        control.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        return LabeledRow(title, null, control, true);
    }

    /// <summary>
    /// Two-column grid: the title and optional subtitle take the remaining width, and the trailing
    /// control sizes to its content. A null or empty subtitle adds no second line.
    /// </summary>
    private FrameworkElement LabeledRow(string title, string? subtitle, FrameworkElement trailing, bool enabled)
    {
        var text = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = title, Style = (Style)FindResource("RowTitleText") });
        if (!string.IsNullOrEmpty(subtitle)) text.Children.Add(new TextBlock { Text = subtitle, Style = (Style)FindResource("RowSubText") });
        if (!enabled) text.Opacity = 0.55;

        var grid = new Grid { Margin = new Thickness(14, 10, 14, 10) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(text, 0);
        Grid.SetColumn(trailing, 1);
        grid.Children.Add(text);
        grid.Children.Add(trailing);
        return grid;
    }

    /// <summary>Ряд кнопок внутри карточки.</summary>
    private FrameworkElement ButtonsRow(params FrameworkElement[] buttons)
    {
        // Each button's margin is overwritten with an 8-pixel right gap.
        var panel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(14, 10, 14, 10),
        };
        foreach (var b in buttons)
        {
            b.Margin = new Thickness(0, 0, 8, 0);
            panel.Children.Add(b);
        }
        return panel;
    }

    /// <summary>Только горизонтальный, без карточки.</summary>
    private FrameworkElement Row(params FrameworkElement[] items)
    {
        // Same spacing as ButtonsRow, but without the card's inner padding.
        var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var e in items)
        {
            e.Margin = new Thickness(0, 0, 8, 0);
            panel.Children.Add(e);
        }
        return panel;
    }

    /// <summary>
    /// The method is named after the Button type; inside it, new Button still creates a WPF Button.
    /// It gives a soft-styled button that runs onClick on each click.
    /// </summary>
    private Button Button(string text, Action onClick)
    {
        var b = new Button { Content = text, Style = (Style)FindResource("SoftButton") };
        b.Click += (_, _) => onClick();
        return b;
    }

    private Button AccentButton(string text, Action onClick)
    {
        var b = new Button { Content = text, Style = (Style)FindResource("AccentButton") };
        b.Click += (_, _) => onClick();
        return b;
    }

    /// <summary>
    /// The initial state is set before the handlers are attached, so building the check box does
    /// not call onChange.
    /// </summary>
    private CheckBox Check(string text, bool value, Action<bool> onChange)
    {
        var c = new CheckBox
        {
            Content = text,
            IsChecked = value,
            Margin = new Thickness(0, 0, 14, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Foreground = (Brush)FindResource("TextPrimary"),
        };
        c.Checked += (_, _) => onChange(true);
        c.Unchecked += (_, _) => onChange(false);
        return c;
    }

    /// <summary>Ползунок громкости от 0 до 1.</summary>
    private Slider VolumeSlider(double value, Action<double> onChange)
    {
        // The incoming value is clamped to 0..1 before the ValueChanged handler is attached, so
        // the clamp itself is not reported back.
        var slider = new Slider { Style = (Style)FindResource("VolumeSlider") };
        slider.Value = Math.Clamp(value, 0, 1);
        slider.ValueChanged += (_, e) => onChange(e.NewValue);
        return slider;
    }

    /// <summary>Выбор вывода звука: системный или отдельное устройство.</summary>
    private ComboBox OutputPicker()
    {
        // Index 0 stands for the system output and is stored as an empty id. The same found + 1
        // offset is used as for the microphone picker.
        var picker = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 220, Width = 220 };
        picker.Items.Add(L10n.T("voice.micSystem"));
        var devices = AudioDevices.Outputs();
        foreach (var d in devices) picker.Items.Add(d.Name);
        var found = devices.FindIndex(d => d.Id == _s.SoundDeviceId);
        picker.SelectedIndex = found >= 0 ? found + 1 : 0;
        picker.SelectionChanged += (_, _) =>
        {
            _s.SoundDeviceId = picker.SelectedIndex > 0 ? devices[picker.SelectedIndex - 1].Id : "";
            // Each change plays the switching cue at the switching volume, as a sample of the
            // newly chosen output.
            Sounds.Play(CueSynth.BoopData, _s.SoundVolume);   // пробник на выбранном выводе
        };
        return picker;
    }

    /// <summary>Выбор звука: «без звука», свой «Тыры-пыры» и системные.</summary>
    private ComboBox SoundPicker(string current, Action<string> onChange, string? ownSoundLabel = null)
    {
        // values runs in parallel with Items, so index i of the picker maps to values[i]. "" means
        // no sound and "tyrypyry" means the built-in sound. A stored name that no longer exists
        // selects the no-sound entry.
        var picker = new ComboBox { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        var values = new List<string>();
        picker.Items.Add(L10n.T("sound.none")); values.Add("");
        picker.Items.Add(ownSoundLabel ?? L10n.T("sound.tyrypyry")); values.Add("tyrypyry");
        foreach (var name in Sounds.SystemSounds())
        {
            picker.Items.Add(name);
            values.Add(name);
        }
        var index = values.IndexOf(current);
        picker.SelectedIndex = index >= 0 ? index : 0;
        picker.SelectionChanged += (_, _) =>
        {
            // The bounds check ignores a cleared selection (-1).
            if (picker.SelectedIndex >= 0 && picker.SelectedIndex < values.Count)
                onChange(values[picker.SelectedIndex]);
        };
        return picker;
    }

    /// <summary>Кнопка пробника рядом с регулятором — проверить громкость.</summary>
    private FrameworkElement WithPlay(FrameworkElement control, Action play)
    {
        // The play callback is supplied by the caller, so each regulator previews its own cue at
        // the volume in effect when the button is clicked.
        var button = new Button { Content = "▶", Style = (Style)FindResource("SoftButton"),
            Padding = new Thickness(9, 4, 9, 4), Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center, ToolTip = L10n.T("sound.preview") };
        button.Click += (_, _) => play();
        var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = System.Windows.VerticalAlignment.Center };
        panel.Children.Add(control);
        panel.Children.Add(button);
        return panel;
    }

    /// <summary>Прогрессполоска: нынешнее значение, потом следом.</summary>
    private void FollowProgress(ProgressBar bar, double current, Action<Action<double>> subscribe, Action<Action<double>> unsubscribe)
    {
        // Progress arrives as a fraction and the bar uses ProgressBar's default 0..100 range, so
        // 0.42 shows as 42.
        bar.Visibility = Visibility.Visible;
        bar.Value = current * 100;
        // Updates go through the Dispatcher, so the bar is set on the UI thread whichever thread
        // raises the event.
        Action<double> onProgress = p => Dispatcher.BeginInvoke(() => bar.Value = p * 100);
        subscribe(onProgress);
        // The handler is removed when the bar unloads, which happens when Show clears the panel.
        // This keeps a redrawn section from leaving stale subscribers behind.
        bar.Unloaded += (_, _) => unsubscribe(onProgress);
    }

    /// <summary>Поле со словами в виде пилюль с крестиком, на карточке.</summary>
    private FrameworkElement ChipsBox(IReadOnlyList<string> words, string emptyText, Action<string> onDelete)
    {
        // With no words, the box shows emptyText instead of chips. Otherwise it shows one chip per
        // word, each with a remove button that passes that word to onDelete.
        var panel = new WrapPanel { Margin = new Thickness(12, 12, 12, 6) };
        if (words.Count == 0)
        {
            panel.Children.Add(new TextBlock { Text = emptyText, Style = (Style)FindResource("HintText") });
        }
        else
        {
            foreach (var word in words)
            {
                var text = new TextBlock { Text = word, Style = (Style)FindResource("RowTitleText"),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center };
                var x = new Button { Style = (Style)FindResource("IconButton"), Margin = new Thickness(5, 0, 0, 0) };
                // Each remove button's closure gets its own chip's word.
                var captured = word;
                x.Click += (_, _) => onDelete(captured);
                var inner = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                inner.Children.Add(text);
                inner.Children.Add(x);
                panel.Children.Add(new Border { Style = (Style)FindResource("Chip"), Child = inner });
            }
        }
        return new Border { Style = (Style)FindResource("Card"), Child = panel };
    }
}
