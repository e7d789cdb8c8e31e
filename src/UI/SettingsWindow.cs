/*
 * Builds the settings window as two columns: a sidebar of section radio buttons with a day/night
 * card pinned under it, and a scrolling content column. Each time a section is shown, the content
 * column is cleared and rebuilt from scratch. Controls write straight into the shared settings
 * object or into the exception, model and history stores, and many handlers call Show again so the
 * page redraws from current state. Language, theme and exception-list events are subscribed in the
 * constructor and released when the window closes; theme and list events are posted to the
 * dispatcher before they touch controls. A set of small factory helpers at the end builds cards,
 * labelled rows, switches, pickers and buttons from named styles in the resource dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Tyrypyry.Core;

namespace Tyrypyry.UI;

public sealed class SettingsWindow : Window
{
    /// <summary>
    /// Shared settings instance. Handlers assign its properties directly. It is flushed when the
    /// window closes and right after the admin switch changes.
    /// </summary>
    private readonly AppSettings _s = AppSettings.Shared;
    private readonly StackPanel _sidebar = new();
    private readonly ScrollViewer _scroll = new();
    private readonly StackPanel _content = new();
    /// <summary>
    /// Section most recently passed to Show. Language changes and ReloadCurrentSection rebuild this
    /// section. It holds the enum's default value until the constructor calls Show(Switching).
    /// </summary>
    private SettingsSection _current;
    /// <summary>
    /// Set only while Show checks a sidebar button from code, so that button's Checked handler does
    /// not call Show a second time.
    /// </summary>
    private bool _switchingSection;
    /// <summary>
    /// Maps each word-list kind to the count label built last by WordListRow. OnListsChanged
    /// rewrites these texts in place instead of rebuilding the page. The next build of the same
    /// kind replaces its entry.
    /// </summary>
    private readonly Dictionary<WordListKind, TextBlock> _listCounters = new();
    private ToggleButton? _themeSwitch;
    private TextBlock? _themeTitle;
    private TextBlock? _themeSub;
    /// <summary>
    /// True only while UpdateThemeFooter sets the switch's IsChecked. During that time the
    /// Checked/Unchecked handlers skip SetMode, so syncing the switch does not force a fixed mode.
    /// </summary>
    private bool _themeSync;
    private const string AuthorSite = "https://author.example";

    /// <summary>
    /// Builds the layout, fills the sidebar, opens the Switching section and wires the window's
    /// lifetime to the shared events it listens to.
    /// </summary>
    public SettingsWindow()
    {
        Title = "Тыры-пыры";
        Icon = AppIcons.Window;
        Width = 800; Height = 700; MinWidth = 760; MinHeight = 460;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // A resource reference, unlike a plain assignment, follows the brush when the theme swaps
        // the resource dictionary.
        SetResourceReference(BackgroundProperty, "WindowBg");

        Grid split = new();
        split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
        split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        DockPanel nav = new() { LastChildFill = true };
        // The footer is added before the sidebar's scroll viewer. With LastChildFill the last
        // child takes the leftover space, so the footer stays docked at the bottom and the section
        // list scrolls above it.
        FrameworkElement themeFooter = BuildThemeFooter();
        DockPanel.SetDock(themeFooter, System.Windows.Controls.Dock.Bottom);
        nav.Children.Add(themeFooter);
        nav.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _sidebar });
        Border sideChrome = new() { BorderThickness = new Thickness(0, 0, 1, 0), Child = nav };
        sideChrome.SetResourceReference(Border.BackgroundProperty, "SidebarBg");
        sideChrome.SetResourceReference(Border.BorderBrushProperty, "Separator");
        _sidebar.Margin = new Thickness(0, 12, 0, 12);
        Grid.SetColumn(sideChrome, 0);
        split.Children.Add(sideChrome);

        _content.Margin = new Thickness(24, 20, 24, 28);
        // The width cap and left alignment keep rows at a readable width when the window is
        // stretched.
        _content.MaxWidth = 520;
        _content.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        _scroll.Content = _content;
        _scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        _scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Grid.SetColumn(_scroll, 1);
        split.Children.Add(_scroll);

        Content = split;

        WindowTweaks.SuppressAltMenu(this);
        // The sidebar must exist before Show runs, because Show finds the radio button to check by
        // its index in the sidebar's children.
        BuildSidebar();
        Show(SettingsSection.Switching);

        // On close, pending settings are written and the app is told to drop its reference to this
        // window, so a later request opens a new one.
        Closed += (_, _) =>
        {
            _s.Flush();
            (Application.Current as App)?.ForgetSettingsWindow();
        };
        // Each subscription is paired with an unsubscribe on Closed. Otherwise the shared events
        // would keep a reference to the closed window and keep calling into it.
        L10n.LanguageChanged += OnLanguageChanged;
        Closed += (_, _) => L10n.LanguageChanged -= OnLanguageChanged;
        ExceptionStore.Shared.Changed += OnListsChanged;
        Closed += (_, _) => ExceptionStore.Shared.Changed -= OnListsChanged;
        ThemeManager.Changed += OnThemeChanged;
        Closed += (_, _) => ThemeManager.Changed -= OnThemeChanged;
    }

    /// <summary>
    /// Builds the day/night card: a toggle that forces dark or light, a title naming the current
    /// look, and a subtitle that doubles as a link back to automatic mode.
    /// </summary>
    private FrameworkElement BuildThemeFooter()
    {
        _themeSwitch = new ToggleButton
        {
            Style = (Style)FindResource("DayNightSwitch"),
            IsChecked = ThemeManager.IsDark,
            ToolTip = L10n.T("theme.tip")
        };
        // These handlers run on user clicks. During UpdateThemeFooter's own assignment the
        // _themeSync flag suppresses them.
        _themeSwitch.Checked += (_, _) => { if (!_themeSync) ThemeManager.SetMode("dark"); };
        _themeSwitch.Unchecked += (_, _) => { if (!_themeSync) ThemeManager.SetMode("light"); };

        _themeTitle = new TextBlock { Style = (Style)FindResource("RowTitleText"), FontWeight = FontWeights.SemiBold };
        _themeSub = new TextBlock { Style = (Style)FindResource("RowSubText") };
        // Clicking or hovering the subtitle does something only when the mode is not already
        // automatic. This matches UpdateThemeFooter, which shows the hand cursor and accent colour
        // only in that case.
        _themeSub.MouseLeftButtonUp += (_, _) => { if (ThemeManager.Mode != "auto") ThemeManager.SetMode("auto"); };
        _themeSub.MouseEnter += (_, _) => { if (ThemeManager.Mode != "auto") _themeSub.TextDecorations = TextDecorations.Underline; };
        _themeSub.MouseLeave += (_, _) => _themeSub.TextDecorations = null;

        StackPanel texts = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0) };
        texts.Children.Add(_themeTitle);
        texts.Children.Add(_themeSub);

        DockPanel row = new();
        DockPanel.SetDock(_themeSwitch, System.Windows.Controls.Dock.Left);
        row.Children.Add(_themeSwitch);
        row.Children.Add(texts);

        Border card = new() { Style = (Style)FindResource("Card"), Padding = new Thickness(10, 9, 10, 9) };
        card.Child = row;
        Grid footer = Elevated(card);
        footer.Margin = new Thickness(12, 8, 12, 14);

        // All three theme fields are set by this point, so UpdateThemeFooter passes its null check
        // and fills in the initial texts.
        UpdateThemeFooter();
        return footer;
    }

    /// <summary>
    /// Brings the footer in line with ThemeManager: switch position, day/night title, and whether
    /// the subtitle reads as plain text or as a reset link.
    /// </summary>
    private void UpdateThemeFooter()
    {
        // Returns early if called before BuildThemeFooter has created the controls.
        if (_themeSwitch is null || _themeTitle is null || _themeSub is null) return;
        _themeSync = true;
        _themeSwitch.IsChecked = ThemeManager.IsDark;
        _themeSync = false;

        _themeTitle.Text = L10n.T(ThemeManager.IsDark ? "theme.night" : "theme.day");
        bool auto = ThemeManager.Mode == "auto";
        _themeSub.Text = L10n.T(auto ? "theme.follows" : "theme.reset");
        _themeSub.Cursor = auto ? null : System.Windows.Input.Cursors.Hand;
        // Automatic mode shows a plain secondary-coloured note. A fixed mode shows an
        // accent-coloured clickable line that, per the handlers above, resets to automatic.
        if (auto) _themeSub.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondary");
        else _themeSub.SetResourceReference(TextBlock.ForegroundProperty, "Accent");
    }

    /// <summary>
    /// Posted to the window's dispatcher so the work runs on the UI thread whatever thread raised
    /// the event. The General page is rebuilt so its theme picker shows the new mode.
    /// </summary>
    private void OnThemeChanged() => Dispatcher.BeginInvoke(() =>
    {
        UpdateThemeFooter();
        if (_current == SettingsSection.General) Show(SettingsSection.General);
    });

    /// <summary>
    /// Refreshes only the counter labels collected by WordListRow, using the localized count
    /// format. No page is rebuilt, so an open list keeps its scroll position.
    /// </summary>
    private void OnListsChanged() => Dispatcher.BeginInvoke(() =>
    {
        foreach (var (kind, label) in _listCounters)
            label.Text = string.Format(L10n.T("list.count"), ListCount(kind));
    });

    /// <summary>
    /// Any kind not matched explicitly falls through to the learned list.
    /// </summary>
    private static int ListCount(WordListKind kind) => kind switch
    {
        WordListKind.Ignored => ExceptionStore.Shared.Ignored.Count,
        WordListKind.ForceSwap => ExceptionStore.Shared.ForceSwap.Count,
        WordListKind.Abbreviations => ExceptionStore.Shared.Abbreviations.Count,
        _ => ExceptionStore.Shared.Learned.Count
    };

    /// <summary>
    /// Depth-first search over the logical tree that returns the first TextBlock whose text matches
    /// exactly, or null if none does. WordListRow uses it to recover the counter label that
    /// ControlRow creates internally. When two labels have the same text, the first in tree order
    /// wins.
    /// </summary>
    private static TextBlock? FindTextBlock(DependencyObject root, string text)
    {
        foreach (DependencyObject child in System.Windows.LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            if (child is TextBlock tb && tb.Text == text) return tb;
            TextBlock? deeper = FindTextBlock(child, text);
            if (deeper != null) return deeper;
        }
        return null;
    }

    /// <summary>
    /// The sidebar is rebuilt because its labels were fixed strings taken from L10n.T at build
    /// time. The current page is then rebuilt in the new language.
    /// </summary>
    private void OnLanguageChanged()
    {
        UpdateThemeFooter();
        BuildSidebar();
        Show(_current);
    }

    /// <summary>
    /// A null section keeps whatever page is open. The window is then shown, restored from
    /// minimized and brought to the front.
    /// </summary>
    public void ShowSection(SettingsSection? section)
    {
        if (section.HasValue) Show(section.Value);
        if (!IsVisible) Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        Focus();
    }

    /// <summary>
    /// Deferred through the dispatcher, so a caller in the middle of its own work does not have the
    /// page torn down under it.
    /// </summary>
    public void ReloadCurrentSection() => Dispatcher.BeginInvoke(() => Show(_current));

    /// <summary>
    /// Order matters: it sets the sidebar order, and Show uses the position of a section in this
    /// array as the index of its radio button.
    /// </summary>
    private static readonly (SettingsSection Section, string Key, string Glyph)[] Sections =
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
    /// Rebuilds every sidebar entry. The glyph is kept in Tag for the SidebarRow style to present.
    /// Sharing one GroupName lets WPF uncheck the previous entry automatically.
    /// </summary>
    private void BuildSidebar()
    {
        _sidebar.Children.Clear();
        foreach ((SettingsSection section, string key, string glyph) in Sections)
        {
            RadioButton item = new()
            {
                Content = L10n.T(key),
                Tag = glyph,
                Style = (Style)FindResource("SidebarRow"),
                GroupName = "sections",
                IsChecked = section == _current
            };
            item.Checked += (_, _) =>
            {
                // Ignores the check that Show performs itself; only user clicks switch the page
                // from here.
                if (_switchingSection) return;
                Show(section);
            };
            _sidebar.Children.Add(item);
        }
    }

    /// <summary>
    /// Records the section, syncs the sidebar selection under the _switchingSection guard, then
    /// clears the content column and rebuilds it. For example, Show(Voice) finds index 4, checks
    /// the fifth radio button and runs BuildVoice. Clearing unloads the old controls, which also
    /// ends any FollowProgress subscriptions on them.
    /// </summary>
    private void Show(SettingsSection section)
    {
        _current = section;
        _switchingSection = true;
        int index = Array.FindIndex(Sections, x => x.Section == section);
        // The bounds and type checks cover a sidebar that has not been built yet or holds fewer
        // entries than the array.
        if (index >= 0 && index < _sidebar.Children.Count && _sidebar.Children[index] is RadioButton b)
            b.IsChecked = true;
        _switchingSection = false;
        _content.Children.Clear();
        // Each new page starts at the top rather than keeping the previous page's scroll offset.
        _scroll.ScrollToTop();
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
    /// Switching page: core auto-correction switches, the manual hotkey, trigger keys, and the
    /// confirmation sound with its output device.
    /// </summary>
    private void BuildSwitching()
    {
        Add(Heading(L10n.T("switch.title")));
        Add(Sub(L10n.T("switch.sub")));
        Gap(10);

        HotkeyPicker manual = new(HotkeyPicker.Kind.Switch);
        // A new hotkey rebuilds the page so the picker and the rest of the page reflect the stored
        // value.
        manual.Changed += () => Show(SettingsSection.Switching);

        // Group conversion is disabled while automatic switching is on, and its subtitle then
        // explains why. Toggling the auto switch below rebuilds the page, so the enabled state and
        // the subtitle follow.
        FrameworkElement groupRow = SwitchRow(
            L10n.T("exp.groupConvert"),
            _s.AutoEnabled ? L10n.T("exp.groupConvertAutoOff") : L10n.T("exp.groupConvertSub"),
            _s.GroupConvert, v => _s.GroupConvert = v, enabled: !_s.AutoEnabled);

        Add(Card(
            SwitchRow(L10n.T("switch.auto"), L10n.T("switch.autoSub"), _s.AutoEnabled,
                v => { _s.AutoEnabled = v; Show(SettingsSection.Switching); }),
            SwitchRow(L10n.T("switch.live"), L10n.T("switch.liveSub"), _s.LiveFixEnabled, v => _s.LiveFixEnabled = v),
            SwitchRow(L10n.T("switch.caps"), L10n.T("switch.capsSub"), _s.FixTwoCapitals, v => _s.FixTwoCapitals = v),
            SwitchRow(L10n.T("switch.dev"), L10n.T("switch.devSub"), _s.DeveloperMode, v => _s.DeveloperMode = v),
            ControlRow(L10n.T("switch.manual"), manual),
            groupRow));

        Gap(8);
        Add(SectionTitle(L10n.T("switch.trig")));
        StackPanel triggers = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
        triggers.Children.Add(Check(L10n.T("key.space"), _s.TriggerSpace, v => _s.TriggerSpace = v));
        triggers.Children.Add(Check(L10n.T("key.enter"), _s.TriggerEnter, v => _s.TriggerEnter = v));
        triggers.Children.Add(Check(L10n.T("key.tab"), _s.TriggerTab, v => _s.TriggerTab = v));
        Add(Card(
            ControlRow(L10n.T("switch.trigAfter"), triggers),
            SwitchRow(L10n.T("switch.arrows"), null, _s.ArrowsCancel, v => _s.ArrowsCancel = v)));

        Gap(8);
        Add(Card(
            SwitchRow(L10n.T("switch.soundOn"), null, _s.SoundEnabled, v => _s.SoundEnabled = v),
            ControlRow(L10n.T("switch.sound"), SoundPicker(_s.SoundName, name =>
            {
                _s.SoundName = name;
                // Choosing a sound saves it and plays a preview, except for the empty "none"
                // entry.
                if (name.Length > 0) Voice.Sounds.PlayNamed(name, _s.SoundVolume, Voice.CueSynth.BoopData);
            })),
            ControlRow(L10n.T("switch.soundVol"), WithPlay(VolumeSlider(_s.SoundVolume, v => _s.SoundVolume = v),
                () => Voice.Sounds.PlayNamed(_s.SoundName, _s.SoundVolume, Voice.CueSynth.BoopData))),
            ControlRow(L10n.T("menu.output"), OutputPicker())));
    }

    /// <summary>
    /// Exceptions page: per-app rules, the ignored, forced-swap and abbreviation word lists, and
    /// the list learned from undos with its pending candidates.
    /// </summary>
    private void BuildExceptions()
    {
        Add(Heading(L10n.T("exc.appsTitle")));
        Add(Sub(L10n.T("exc.appsSub")));
        Gap(10);
        // App rules are shown sorted case-insensitively by executable name.
        List<KeyValuePair<string, string>> exceptionApps = ExceptionStore.Shared.AppModes
            .OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase).ToList();
        if (exceptionApps.Count == 0)
            Add(Card(PaddedText(L10n.T("exc.appsEmpty"))));
        else
            Add(Card(exceptionApps.Select(p => AppExceptionRow(p.Key, p.Value)).ToArray()));
        Gap(6);
        Button addApp = Button(L10n.T("exc.addApp"), AddExceptionApp);
        ComboBox pick = RunningAppsPicker();
        Add(Row(addApp, pick));
        Gap(4);
        Add(Hint(L10n.T("exc.appsHint")));

        Gap(16);
        Add(Heading(L10n.T("exc.title")));
        Add(Sub(L10n.T("exc.sub")));
        Gap(8);
        Add(Card(SwitchRow(L10n.T("exc.rightClickTitle"), L10n.T("exc.rightClickSub"),
            _s.RightClickExceptionEnabled, v => _s.RightClickExceptionEnabled = v)));
        Gap(8);
        Add(WordListRow(WordListKind.Ignored, ExceptionStore.Shared.Ignored.Count));
        Gap(4);
        Add(Hint(L10n.T("exc.hint")));

        Gap(16);
        Add(Heading(L10n.T("force.title")));
        Add(Sub(L10n.T("force.sub")));
        Gap(8);
        Add(WordListRow(WordListKind.ForceSwap, ExceptionStore.Shared.ForceSwap.Count));
        Gap(4);
        Add(Hint(L10n.T("force.hint")));

        Gap(16);
        Add(Heading(L10n.T("abbr.title")));
        Add(Sub(L10n.T("abbr.sub")));
        Gap(8);
        Add(Card(SwitchRow(
            L10n.T("abbr.switch"), L10n.T("abbr.switchSub"),
            _s.KeepAbbreviations, v => _s.KeepAbbreviations = v)));
        Gap(8);
        Add(WordListRow(WordListKind.Abbreviations, ExceptionStore.Shared.Abbreviations.Count));
        Gap(4);
        Add(Hint(L10n.T("abbr.hint")));

        Gap(16);
        Add(Card(SwitchRow(
            L10n.T("learn.title"), L10n.T("learn.sub"),
            _s.LearnOnUndoEnabled, v => _s.LearnOnUndoEnabled = v)));
        Gap(8);
        Add(WordListRow(WordListKind.Learned, ExceptionStore.Shared.Learned.Count));
        // Each pending entry carries the source word and two counts, which are put into the
        // localized pendingItem template. All entries are joined on one hint line.
        List<(string Word, int Count, int Needed)> pending = UndoLearner.Shared.Pending();
        if (pending.Count > 0)
        {
            Gap(6);
            Add(Hint(L10n.T("learn.pending") + "  " +
                string.Join(";  ", pending.Select(p => string.Format(L10n.T("learn.pendingItem"),
                    p.Word, p.Count, p.Needed)))));
        }
        Gap(6);
        // Clearing the learned list rebuilds the page so the counter and pending line update.
        Add(Row(Button(L10n.T("learn.clear"), () => { ExceptionStore.Shared.ClearLearned(); Show(SettingsSection.Exceptions); })));
        Gap(4);
        Add(Hint(L10n.T("learn.hint")));

        Gap(12);
        Add(SectionTitle(L10n.T("exc.builtinTitle")));
        Add(Hint(L10n.T("exc.builtinBody")));
    }

    /// <summary>
    /// Builds one card per word list: a counter label plus buttons to open the list editor or the
    /// raw file. It also records the counter in _listCounters so later list changes can update the
    /// number without a rebuild.
    /// </summary>
    private FrameworkElement WordListRow(WordListKind kind, int count)
    {
        Button open = Button(L10n.T("list.open"), () => WordListWindow.ShowFor(kind));
        Button openFile = Button(L10n.T("list.openFile"), () =>
        {
            // Kinds without an explicit case open the learned-words file, the same fallback
            // ListCount uses.
            string path = kind switch
            {
                WordListKind.Ignored => ExceptionStore.IgnoredFile,
                WordListKind.ForceSwap => ExceptionStore.ForceSwapFile,
                WordListKind.Abbreviations => ExceptionStore.AbbreviationsFile,
                _ => ExceptionStore.LearnedFile
            };
            try
            {
                // An empty file is created first so the shell has something to open. Any failure
                // goes to the log instead of reaching the user.
                if (!File.Exists(path)) File.WriteAllText(path, "");
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex) { Log.Write("исключения: файл не открылся — " + ex.Message); }
        });
        StackPanel buttons = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
        buttons.Children.Add(open);
        openFile.Margin = new Thickness(8, 0, 0, 0);
        buttons.Children.Add(openFile);

        string counterText = string.Format(L10n.T("list.count"), count);
        FrameworkElement row = Card(ControlRow(counterText, buttons));
        // ControlRow does not return its title label, so it is found again by its exact text.
        TextBlock? counter = FindTextBlock(row, counterText);
        if (counter != null) _listCounters[kind] = counter;
        return row;
    }

    /// <summary>
    /// Trims the input, ignores blank text, stores the word and rebuilds the page so the counters
    /// and lists reflect it.
    /// </summary>
    private void AddIgnoredWord(string text)
    {
        string word = text.Trim();
        if (word.Length == 0) return;
        ExceptionStore.Shared.AddIgnored(word);
        Show(SettingsSection.Exceptions);
    }

    /// <summary>
    /// Same flow as AddIgnoredWord, for the forced-swap list.
    /// </summary>
    private void AddForceSwapWord(string text)
    {
        string word = text.Trim();
        if (word.Length == 0) return;
        ExceptionStore.Shared.AddForceSwap(word);
        Show(SettingsSection.Exceptions);
    }

    /// <summary>
    /// One row per app rule: executable name, a two-choice mode picker and a remove button. The
    /// picker's index 1 means "soft" and index 0 means "off".
    /// </summary>
    private FrameworkElement AppExceptionRow(string exeName, string mode)
    {
        TextBlock name = new()
        {
            Text = exeName,
            Style = (Style)FindResource("RowTitleText"),
            VerticalAlignment = VerticalAlignment.Center
        };
        ComboBox modes = new()
        {
            Style = (Style)FindResource("Picker"),
            MinWidth = 110,
            Width = 110
        };
        modes.Items.Add(L10n.T("exc.off"));
        modes.Items.Add(L10n.T("exc.soft"));
        // Any stored mode other than "soft" displays as the first choice. It is written back as
        // "off" only if the user changes the selection.
        modes.SelectedIndex = mode == "soft" ? 1 : 0;
        modes.SelectionChanged += (_, _) => ExceptionStore.Shared.SetAppMode(
            exeName, modes.SelectedIndex == 1 ? "soft" : "off");
        Button remove = new() { Style = (Style)FindResource("IconButton"), Margin = new Thickness(10, 0, 0, 0) };
        // Removing an app rebuilds the page so the row disappears.
        remove.Click += (_, _) => { ExceptionStore.Shared.RemoveApp(exeName); Show(SettingsSection.Exceptions); };

        Grid row = new() { Margin = new Thickness(14, 8, 12, 8) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(name, 0);
        Grid.SetColumn(modes, 1);
        Grid.SetColumn(remove, 2);
        row.Children.Add(name);
        row.Children.Add(modes);
        row.Children.Add(remove);
        return row;
    }

    /// <summary>
    /// Only the file name is kept, so the rule matches the program by executable name wherever it
    /// is installed. New rules start in "off" mode.
    /// </summary>
    private void AddExceptionApp()
    {
        Microsoft.Win32.OpenFileDialog dialog = new()
        {
            Filter = "Программы (*.exe)|*.exe",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
        };
        if (dialog.ShowDialog(this) != true) return;
        string exe = Path.GetFileName(dialog.FileName);
        if (exe.Length == 0) return;
        ExceptionStore.Shared.SetAppMode(exe, "off");
        Show(SettingsSection.Exceptions);
    }

    /// <summary>
    /// Lists running programs that own a main window, as executable names, without this app's own
    /// process. Entries are de-duplicated and sorted case-insensitively, so several windows of the
    /// same process produce one entry. Index 0 is a placeholder prompt.
    /// </summary>
    private ComboBox RunningAppsPicker()
    {
        ComboBox pick = new()
        {
            Style = (Style)FindResource("Picker"),
            MinWidth = 200
        };
        pick.Items.Add(L10n.T("exc.fromRunning"));
        var running = System.Diagnostics.Process.GetProcesses()
            .Where(p => p.MainWindowHandle != IntPtr.Zero && p.ProcessName.Length > 0)
            .Select(p => p.ProcessName + ".exe")
            .Where(n => !n.Equals("Tyrypyry.exe", StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
        foreach (string n in running) pick.Items.Add(n);
        pick.SelectedIndex = 0;
        pick.SelectionChanged += (_, _) =>
        {
            // The placeholder at index 0 does nothing. Picking a real entry adds it in "off" mode
            // and rebuilds the page, which also resets the picker.
            if (pick.SelectedIndex <= 0) return;
            ExceptionStore.Shared.SetAppMode((string)pick.SelectedItem, "off");
            Show(SettingsSection.Exceptions);
        };
        return pick;
    }

    /// <summary>
    /// Snippets page: the editor control does its own loading and saving; this method only places
    /// it between a heading and a hint.
    /// </summary>
    private void BuildSnippets()
    {
        Add(Heading(L10n.T("snip.title")));
        Add(Sub(L10n.T("snip.sub")));
        Gap(10);
        SnippetsEditor editor = new();
        Add(editor);
        Gap(6);
        Add(Hint(L10n.T("snip.hint")));
    }

    /// <summary>
    /// Translation page: enable switch and hotkey, a cue sound with its own default label and
    /// volume, and the offline model pack card.
    /// </summary>
    private void BuildTranslate()
    {
        Add(Heading(L10n.T("tr.title")));
        Add(Sub(L10n.T("tr.sub")));
        Gap(10);
        Add(Card(
            SwitchRow(L10n.T("tr.enabled"), L10n.T("tr.enabledSub"), _s.TranslateEnabled, v => _s.TranslateEnabled = v),
            ControlRow(L10n.T("tr.hotkey"), new HotkeyPicker(HotkeyPicker.Kind.Translate))));
        Gap(8);
        Add(Card(
            SwitchRow(L10n.T("tr.sound"), null, _s.TranslateSoundEnabled, v => _s.TranslateSoundEnabled = v),
            ControlRow(L10n.T("switch.sound"), SoundPicker(_s.TranslateSoundName, name =>
            {
                _s.TranslateSoundName = name;
                if (name.Length > 0) Voice.Sounds.PlayNamed(name, _s.TranslateSoundVolume, Voice.CueSynth.TranslateData);
            }, L10n.T("sound.tyrypyryTr"))),
            ControlRow(L10n.T("tr.soundVol"), WithPlay(VolumeSlider(_s.TranslateSoundVolume, v => _s.TranslateSoundVolume = v),
                () => Voice.Sounds.PlayNamed(_s.TranslateSoundName, _s.TranslateSoundVolume, Voice.CueSynth.TranslateData)))));
        Gap(8);
        Add(SectionTitle(L10n.T("tr.packTitle")));
        Add(TranslationPackCard());
        Gap(6);
        Add(Hint(L10n.T("tr.how")));
    }

    /// <summary>
    /// Builds the pack card in one of three states: downloading (progress bar and cancel),
    /// installed (size and delete), or absent (download). The state is read once when the card is
    /// built and changes only through a rebuild.
    /// </summary>
    private FrameworkElement TranslationPackCard()
    {
        bool installed = Translate.TranslationModels.AllInstalled();
        TextBlock name = new() { Text = L10n.T("tr.packName"), Style = (Style)FindResource("RowTitleText") };
        TextBlock note = new()
        {
            Text = installed
                ? $"{L10n.T("tr.installed")}  ·  {Translate.TranslationModels.DiskSize() / 1024 / 1024} МБ"
                : L10n.T("tr.notInstalled"),
            Style = (Style)FindResource("RowSubText")
        };
        if (installed) note.Foreground = (Brush)FindResource("Accent");

        ProgressBar bar = new() { Height = 4, Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };
        Button action;
        if (Translate.TranslationModels.IsDownloading)
        {
            note.Text = L10n.T("tr.downloading");
            FollowProgress(bar, Translate.TranslationModels.Progress,
                h => Translate.TranslationModels.ProgressChanged += h,
                h => Translate.TranslationModels.ProgressChanged -= h);
            action = new Button { Style = (Style)FindResource("SoftButton"), Content = L10n.T("common.cancel") };
            // The button is disabled at once so repeated clicks during cancellation do nothing.
            action.Click += (_, _) => { action.IsEnabled = false; Translate.TranslationModels.Cancel(); };
        }
        else
        {
            action = new Button
            {
                Style = (Style)FindResource(installed ? "SoftButton" : "AccentButton"),
                Content = installed ? L10n.T("tr.delete") : L10n.T("tr.download")
            };
            // The installed flag captured at build time decides whether this click deletes or
            // downloads.
            action.Click += async (_, _) =>
            {
                if (installed)
                {
                    Translate.TranslationModels.DeleteAll();
                    Show(SettingsSection.Translate);
                    return;
                }
                // The page is rebuilt right after the download starts, so the card can show its
                // in-progress state, and again when the task finishes. A failure banner appears
                // only if the download failed without being cancelled.
                if (Translate.TranslationModels.IsDownloading) return;
                Task<bool> task = Translate.TranslationModels.DownloadAllAsync(_ => { });
                Show(SettingsSection.Translate);
                bool ok = await task;
                Show(SettingsSection.Translate);
                if (!ok && !Translate.TranslationModels.LastCancelled)
                    Banner.Show("Тыры-пыры", L10n.T("tr.notInstalled"));
            };
        }

        StackPanel texts = new();
        texts.Children.Add(name);
        texts.Children.Add(note);
        Grid row = new() { Margin = new Thickness(14, 10, 14, 10) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(texts, 0);
        Grid.SetColumn(action, 1);
        row.Children.Add(texts);
        row.Children.Add(action);

        StackPanel stack = new();
        stack.Children.Add(row);
        stack.Children.Add(bar);
        return Card(stack);
    }

    /// <summary>
    /// Voice page: dictation switches and pickers, speech model management, the Windows voice
    /// typing controls, and dictation history with retention.
    /// </summary>
    private void BuildVoice()
    {
        Add(Heading(L10n.T("voice.title")));
        Add(Sub(L10n.T("voice.sub")));
        Gap(10);

        ComboBox mode = new() { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        mode.Items.Add(L10n.T("voice.modeHold"));
        mode.Items.Add(L10n.T("voice.modeToggle"));
        // Any stored value other than "toggle" shows and saves as hold mode.
        mode.SelectedIndex = _s.VoiceHoldMode == "toggle" ? 1 : 0;
        mode.SelectionChanged += (_, _) => _s.VoiceHoldMode = mode.SelectedIndex == 1 ? "toggle" : "hold";

        ComboBox lang = new() { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        lang.Items.Add(L10n.T("voice.langAuto"));
        lang.Items.Add("Русский"); lang.Items.Add("English");
        lang.Items.Add("Español"); lang.Items.Add("Português");
        // Unknown or "auto" language codes select the first entry. The reverse mapping turns index
        // 0 back into "auto".
        lang.SelectedIndex = _s.VoiceLanguage switch
        {
            "ru" => 1, "en" => 2, "es" => 3, "pt" => 4, _ => 0
        };
        lang.SelectionChanged += (_, _) => _s.VoiceLanguage = lang.SelectedIndex switch
        {
            1 => "ru", 2 => "en", 3 => "es", 4 => "pt", _ => "auto"
        };
        // The fixed language picker is usable only when language-independent recognition is on.
        // The switch below updates this together with the setting.
        lang.IsEnabled = _s.VoiceLanguageIndependent;

        ComboBox mic = new() { Style = (Style)FindResource("Picker"), MinWidth = 220, Width = 220 };
        mic.Items.Add(L10n.T("voice.micSystem"));
        List<Voice.AudioDevices.Device> devices = Voice.AudioDevices.Inputs();
        foreach (Voice.AudioDevices.Device d in devices) mic.Items.Add(d.Name);
        int micIndex = devices.FindIndex(d => d.Id == _s.VoiceMicUid);
        // Item 0 is the system default, so device positions are shifted by one. For example, a
        // saved id matching devices[2] selects item 3. Choosing item 0 stores an empty id.
        mic.SelectedIndex = micIndex >= 0 ? micIndex + 1 : 0;
        mic.SelectionChanged += (_, _) => _s.VoiceMicUid = mic.SelectedIndex > 0 ? devices[mic.SelectedIndex - 1].Id : "";

        ComboBox warm = new() { Style = (Style)FindResource("Picker"), MinWidth = 120, Width = 120 };
        // Seconds offered for the warm window. A stored value not in the list gives IndexOf -1,
        // which Math.Max turns into item 0 (15). That value is saved only if the user changes the
        // selection.
        int[] warmOptions = { 15, 30, 60, 300 };
        foreach (int w in warmOptions) warm.Items.Add(L10n.WarmDurTitle(w));
        warm.SelectedIndex = Math.Max(0, Array.IndexOf(warmOptions, _s.VoiceWarmSeconds));
        warm.SelectionChanged += (_, _) =>
        {
            if (warm.SelectedIndex >= 0) _s.VoiceWarmSeconds = warmOptions[warm.SelectedIndex];
        };

        Add(Card(
            SwitchRow(L10n.T("voice.on"), null, _s.VoiceEnabled, v => _s.VoiceEnabled = v),
            ControlRow(L10n.T("voice.hotkey"), new HotkeyPicker(HotkeyPicker.Kind.Voice)),
            ControlRow(L10n.T("voice.mode"), mode),
            SwitchRow(L10n.T("voice.langIndependent"), L10n.T("voice.langIndependentSub"), _s.VoiceLanguageIndependent,
                v => { _s.VoiceLanguageIndependent = v; lang.IsEnabled = v; Voice.VoiceController.Shared.Preload(); }),
            ControlRow(L10n.T("voice.lang"), lang),
            ControlRow(L10n.T("voice.mic"), mic),
            ButtonsRow(Button(L10n.T("voice.micSettings"), Voice.AudioDevices.OpenSoundSettings)),
            SwitchRow(L10n.T("voice.escCancel"), null, _s.EscCancelsDictation, v => _s.EscCancelsDictation = v),
            SwitchRow(L10n.T("voice.warm"), L10n.T("voice.warmSub"), _s.VoiceWarmWindow, v => _s.VoiceWarmWindow = v),
            ControlRow(L10n.T("voice.warmDur"), warm),
            SwitchRow(L10n.T("voice.sound"), null, _s.VoiceSoundEnabled, v => _s.VoiceSoundEnabled = v),
            ControlRow(L10n.T("voice.soundVol"), WithPlay(VolumeSlider(_s.VoiceSoundVolume, v => _s.VoiceSoundVolume = v),
                () => Voice.Sounds.Play(Voice.CueSynth.StartData, _s.VoiceSoundVolume)))));

        Gap(10);
        Add(SectionTitle(L10n.T("voice.modelsTitle")));
        Add(Card(Voice.ModelCatalog.All.Select(m => ModelRow(m)).ToArray()));
        Gap(4);
        TextBlock dirValue = ValueText(Voice.ModelCatalog.ModelsDir);
        dirValue.TextWrapping = TextWrapping.Wrap;
        Add(Card(
            ControlRow(L10n.T("voice.modelsDir"), dirValue),
            ButtonsRow(Button(L10n.T("voice.openModelsDir"),
                () =>
                {
                    // The folder path is quoted so Explorer receives it as one argument even if it
                    // contains spaces. Failures are logged.
                    try { Process.Start(new ProcessStartInfo("explorer.exe", "\"" + Voice.ModelCatalog.ModelsDir + "\"") { UseShellExecute = true }); }
                    catch (Exception ex) { Log.Write("модели: папка не открылась — " + ex.Message); }
                }))));
        Gap(4);
        Add(Hint(L10n.T("voice.modelsNote")));
        Gap(4);
        Add(Hint(L10n.T("voice.gaNote")));

        Gap(16);
        Add(SectionTitle(L10n.T("winvoice.title")));
        Gap(6);
        // Read once per build. When any packs were already removed, their count replaces the
        // default row label.
        string[] removed = Core.WindowsVoiceTyping.RemovedPacks();
        Button removePacks = Button(L10n.T("winvoice.remove"), async () =>
        {
            // Removal asks for confirmation first. A null error means success; otherwise the error
            // text goes into the failure message. The page is rebuilt afterwards so the row label
            // picks up the new count.
            if (MessageBox.Show(L10n.T("winvoice.removeConfirmSub"), L10n.T("winvoice.removeConfirm"),
                MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
            string? error = await Task.Run(() => Core.WindowsVoiceTyping.RemoveSpeechPacks());
            MessageBox.Show(error == null ? L10n.T("winvoice.removeDone") : string.Format(L10n.T("winvoice.removeFail"), error),
                "Тыры-пыры", MessageBoxButton.OK, error == null ? MessageBoxImage.Information : MessageBoxImage.Error);
            Show(SettingsSection.Voice);
        });
        Add(Card(
            SwitchRow(L10n.T("winvoice.disable"), L10n.T("winvoice.disableSub"),
                _s.WindowsVoiceTypingDisabled, v =>
                {
                    // SetDisabled returns null on success or an error text, which is shown in a
                    // message box.
                    string? error = Core.WindowsVoiceTyping.SetDisabled(v);
                    if (error != null)
                        MessageBox.Show(string.Format(L10n.T("winvoice.removeFail"), error), "Тыры-пыры",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }),
            ControlRow(removed.Length > 0 ? string.Format(L10n.T("winvoice.removedAlready"), removed.Length) : L10n.T("winvoice.removeRow"), removePacks)));
        Gap(4);
        Add(Hint(L10n.T("winvoice.hint")));

        ComboBox retention = new() { Style = (Style)FindResource("Picker"), MinWidth = 160, Width = 160 };
        (int Minutes, string Label)[] retOptions =
        {
            (60, L10n.T("voice.ret60")),
            (480, L10n.T("voice.ret480")),
            (4320, L10n.T("voice.ret3")),
            (10080, L10n.T("voice.ret7")),
            (43200, L10n.T("voice.ret30")),
            (0, L10n.T("voice.retForever"))
        };
        foreach ((_, string text) in retOptions) retention.Items.Add(text);
        // A stored value not among the options selects the first entry.
        retention.SelectedIndex = Math.Max(0, Array.FindIndex(retOptions, o => o.Minutes == _s.VoiceHistoryMinutes));
        retention.SelectionChanged += (_, _) =>
        {
            if (retention.SelectedIndex < 0) return;
            _s.VoiceHistoryMinutes = retOptions[retention.SelectedIndex].Minutes;
            // Retention is applied immediately, so history older than the new limit is handled
            // without waiting for the next entry.
            Voice.VoiceHistory.Shared.ApplyRetention();
        };

        Gap(10);
        Add(Card(
            SwitchRow(L10n.T("voice.history"), L10n.T("voice.historySub"), _s.VoiceHistoryEnabled, v => _s.VoiceHistoryEnabled = v),
            ControlRow(L10n.T("voice.retention"), retention),
            ButtonsRow(
                Button(L10n.T("voice.showHistory"), () => (Application.Current as App)?.ShowVoiceHistory()),
                Button(L10n.T("voice.histClear"), () => Voice.VoiceHistory.Shared.Clear()),
                Button(L10n.T("voice.log"), Log.Open))));
        Gap(4);
        Add(Hint(L10n.T("voice.logHint")));

        Gap(4);
        Add(Hint(L10n.T("voice.foot")));
    }

    /// <summary>
    /// Builds one model row in one of three states: this model is downloading, not installed, or
    /// installed. Installed models also get language check boxes.
    /// </summary>
    private FrameworkElement ModelRow(Voice.SpeechModel model)
    {
        bool installed = model.IsInstalled();
        // The default model (VoiceModel) serves "Auto"; its note gets the accent colour and it has
        // no "make default" button.
        bool active = Voice.ModelCatalog.Active().Id == model.Id;
        // Only one download runs at a time, so this row counts as downloading only when the
        // downloader's current id is this model's.
        bool downloading = Voice.ModelDownloader.Shared.DownloadingId == model.Id;

        TextBlock name = new() { Text = model.DisplayName, Style = (Style)FindResource("RowTitleText") };
        TextBlock note = new()
        {
            Text = installed
                ? $"{model.Note}  ·  {model.DiskSize() / 1024 / 1024} МБ  ·  {L10n.T("voice.installed")}"
                  + (active ? "  ·  " + L10n.T("voice.active") : "")
                : model.Note + "  ·  " + model.SizeText + (downloading ? "  ·  " + L10n.T("voice.downloading") : ""),
            Style = (Style)FindResource("RowSubText")
        };
        if (active) note.Foreground = (Brush)FindResource("Accent");

        ProgressBar bar = new() { Height = 4, Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed };

        StackPanel actions = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        if (downloading)
        {
            FollowProgress(bar, Voice.ModelDownloader.Shared.Progress,
                h => Voice.ModelDownloader.Shared.ProgressChanged += h,
                h => Voice.ModelDownloader.Shared.ProgressChanged -= h);
            Button cancel = new() { Content = L10n.T("common.cancel"), Style = (Style)FindResource("SoftButton") };
            cancel.Click += (_, _) => { cancel.IsEnabled = false; Voice.ModelDownloader.Shared.Cancel(); };
            actions.Children.Add(cancel);
        }
        else if (!installed)
        {
            // The download button starts disabled while any model is downloading, and the handler
            // checks again in case a download started after the page was built.
            Button download = new() { Content = L10n.T("voice.download"), Style = (Style)FindResource("AccentButton"), IsEnabled = !Voice.ModelDownloader.Shared.IsDownloading };
            download.Click += async (_, _) =>
            {
                if (Voice.ModelDownloader.Shared.IsDownloading) return;
                Task<bool> task = Voice.ModelDownloader.Shared.DownloadAsync(model, _ => { });
                Show(SettingsSection.Voice);
                bool ok = await task;
                // A newly downloaded model becomes the active one only when the current active
                // model is not installed. Otherwise the user's choice stands. The page is rebuilt
                // both when the download starts and when it ends.
                if (ok && !Voice.ModelCatalog.Active().IsInstalled()) _s.VoiceModel = model.Id;
                Show(SettingsSection.Voice);
                if (!ok && !Voice.ModelDownloader.Shared.LastCancelled)
                    Banner.Show("Тыры-пыры", L10n.T("voice.downloadFailed"));
            };
            actions.Children.Add(download);
        }
        else
        {
            if (!active)
            {
                // Models run side by side, so nothing is unloaded: the next "Auto" dictation
                // simply picks the new default.
                Button use = new() { Content = L10n.T("voice.use"), Style = (Style)FindResource("SoftButton") };
                use.Click += (_, _) => { _s.VoiceModel = model.Id; Show(SettingsSection.Voice); };
                actions.Children.Add(use);
            }
            Button delete = new() { Content = L10n.T("voice.delete"), Style = (Style)FindResource("SoftButton"), Margin = new Thickness(8, 0, 0, 0) };
            delete.Click += (_, _) =>
            {
                if (MessageBox.Show(L10n.T("voice.delConfirmSub"), string.Format(L10n.T("voice.delConfirm"), model.DisplayName),
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
                // The engine unloads the model before its files are deleted. If the deleted model
                // was selected, the first remaining installed model takes its place, or the
                // GigaAmV4 id when none remain.
                Voice.SpeechEngine.Shared.Unload(model.Id);
                Voice.ModelDownloader.Delete(model);
                if (_s.VoiceModel == model.Id)
                    _s.VoiceModel = Voice.ModelCatalog.Installed().FirstOrDefault()?.Id ?? Voice.ModelCatalog.GigaAmV4.Id;
                Show(SettingsSection.Voice);
            };
            actions.Children.Add(delete);
        }

        StackPanel texts = new();
        texts.Children.Add(name);
        texts.Children.Add(note);
        if (installed)
        {
            WrapPanel langs = new() { Margin = new Thickness(0, 6, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            langs.Children.Add(new TextBlock
            {
                Text = L10n.T("voice.modelLangs"),
                Style = (Style)FindResource("RowSubText"),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            // The set starts from the languages currently assigned to this model. Each check box
            // adds or removes its language and saves the whole set. Boxes for languages the model
            // cannot speak are disabled.
            var assigned = new HashSet<string>(Voice.ModelCatalog.AssignedLanguages(model), StringComparer.Ordinal);
            foreach (string language in Voice.ModelCatalog.Languages)
            {
                CheckBox check = Check(L10n.LangTitle(language), assigned.Contains(language), on =>
                {
                    if (on) assigned.Add(language); else assigned.Remove(language);
                    _s.SetModelLanguages(model.Id, assigned);
                });
                check.IsEnabled = Voice.ModelCatalog.CanSpeak(model, language);
                langs.Children.Add(check);
            }
            texts.Children.Add(langs);
        }

        Grid row = new() { Margin = new Thickness(14, 10, 14, 10) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(texts, 0);
        Grid.SetColumn(actions, 1);
        row.Children.Add(texts);
        row.Children.Add(actions);

        StackPanel stack = new();
        stack.Children.Add(row);
        stack.Children.Add(bar);
        return stack;
    }

    /// <summary>
    /// General page: interface language, theme, launch at login, and the admin, microphone and log
    /// controls.
    /// </summary>
    private void BuildGeneral()
    {
        Add(Heading(L10n.T("gen.title")));
        Add(Sub(L10n.T("gen.sub")));
        Gap(10);

        ComboBox language = new() { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        language.Items.Add(L10n.T("lang.auto"));
        language.Items.Add(L10n.T("lang.ru"));
        language.Items.Add(L10n.T("lang.en"));
        language.SelectedIndex = _s.Language switch { "ru" => 1, "en" => 2, _ => 0 };
        language.SelectionChanged += (_, _) =>
        {
            _s.Language = language.SelectedIndex switch { 1 => "ru", 2 => "en", _ => "auto" };
            // The notification reaches OnLanguageChanged, which rebuilds the sidebar and this page
            // in the new language.
            L10n.NotifyLanguageChanged();
        };

        ComboBox theme = new() { Style = (Style)FindResource("Picker"), MinWidth = 180, Width = 180 };
        theme.Items.Add(L10n.T("theme.auto"));
        theme.Items.Add(L10n.T("theme.light"));
        theme.Items.Add(L10n.T("theme.dark"));
        theme.SelectedIndex = ThemeManager.Mode switch { "light" => 1, "dark" => 2, _ => 0 };
        // SetMode raises ThemeManager.Changed, and OnThemeChanged then rebuilds this page and the
        // footer to match.
        theme.SelectionChanged += (_, _) => ThemeManager.SetMode(theme.SelectedIndex switch { 1 => "light", 2 => "dark", _ => "auto" });

        Add(Card(
            ControlRow(L10n.T("priv.lang"), language),
            ControlRow(L10n.T("theme.title"), theme),
            SwitchRow(L10n.T("switch.login"), null, _s.LaunchAtLogin, v => _s.LaunchAtLogin = v)));

        Gap(10);
        Add(SectionTitle(L10n.T("gen.access")));
        {
            // Elevation is read once per build. It decides the status text, its accent colour, and
            // whether the restart button is shown.
            bool isAdmin = Core.Autostart.IsElevated;
            TextBlock hint = new()
            {
                Text = isAdmin ? L10n.T("gen.adminNow") : L10n.T("gen.adminNot"),
                Style = (Style)FindResource("RowSubText"),
                Margin = new Thickness(14, 0, 14, 10)
            };
            if (isAdmin) hint.Foreground = (Brush)FindResource("Accent");
            var rows = new List<FrameworkElement>
            {
                SwitchRow(L10n.T("gen.admin"), L10n.T("gen.adminSub"), _s.RunAsAdmin, v =>
                {
                    _s.RunAsAdmin = v;
                    // Settings are flushed before a possible relaunch, so the new process reads
                    // the changed flag. The relaunch is offered only when turning the switch on
                    // while not already elevated, and only if the user confirms.
                    _s.Flush();
                    if (v && !Core.Autostart.IsElevated &&
                        MessageBox.Show(L10n.T("gen.adminRestartAsk"),
                            "Тыры-пыры", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        (Application.Current as App)?.RelaunchAsAdmin();
                    Show(SettingsSection.General);
                }),
                hint
            };
            if (!isAdmin)
                rows.Add(ButtonsRow(AccentButton(L10n.T("gen.adminRestart"),
                    () => (Application.Current as App)?.RelaunchAsAdmin())));
            rows.Add(ButtonsRow(Button(L10n.T("gen.mic"), Voice.AudioDevices.OpenMicrophonePrivacy),
                Button(L10n.T("gen.log"), Log.Open)));
            // The row list is a List, which Card accepts through its params IReadOnlyList
            // parameter.
            Add(Card(rows));
        }
        Gap(4);
        Add(Hint(L10n.T("gen.accessHint")));
        Gap(4);
        Add(Hint(L10n.T("gen.micHint")));
    }

    /// <summary>
    /// Privacy page: static localized text only.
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
    /// About page: descriptive texts, feedback and source links, version, licence, rescued count,
    /// and buttons for the changelog and welcome screens.
    /// </summary>
    private void BuildAbout()
    {
        // Only major.minor.build is shown. If the assembly has no version, "0.0.0" is shown.
        string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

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
        Add(Card(ButtonsRow(
            Button(L10n.T("about.fbBtn"), () => OpenUrl(AuthorSite)),
            Button(L10n.T("about.source"), () => OpenUrl("https://code.example/project")))));

        Gap(12);
        TextBlock versionValue = new()
        {
            Text = version,
            Style = (Style)FindResource("RowTitleText"),
            Foreground = (Brush)FindResource("TextSecondary"),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = "🐾"
        };
        versionValue.MouseLeftButtonUp += (_, _) =>
        {
            // Each click on the version is reported to VersionTap, and a sound plays only when it
            // returns true.
            if (Voice.CueSynth.VersionTap())
                Voice.Sounds.Play(Voice.CueSynth.MeowData, 0.7);
        };
        TextBlock authorValue = new()
        {
            Text = "Пример П.П. · author.example",
            Style = (Style)FindResource("RowTitleText"),
            Foreground = (Brush)FindResource("Accent"),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = AuthorSite
        };
        authorValue.MouseLeftButtonUp += (_, _) => OpenUrl(AuthorSite);
        Add(Card(
            ControlRow(L10n.T("about.version"), versionValue),
            ControlRow(L10n.T("about.author"), authorValue),
            ControlRow(L10n.T("about.license"), ValueText(L10n.T("about.licenseVal"))),
            ControlRow(L10n.T("about.rescued"), ValueText(RescuedDisplay())),
            ButtonsRow(Button(L10n.T("about.whatsNew"), ShowWhatsNew),
                Button(L10n.T("about.welcome"), () => (Application.Current as App)?.ShowWelcome()))));
        Gap(6);
        Add(Hint(L10n.T("about.disclaimer")));
        Gap(8);
        Add(Hint(L10n.T("about.foot")));
        Gap(4);
        Add(Hint(L10n.T("about.credits")));
    }

    /// <summary>
    /// A zero or negative count shows a localized "none yet" text. Otherwise the number is grouped
    /// in the Russian format whatever the interface language, for example 12345 → "12 345".
    /// </summary>
    private string RescuedDisplay()
    {
        int count = _s.RescuedCount;
        if (count <= 0) return L10n.Current != UiLanguage.Ru ? "none yet 🥚" : "пока ни одной 🥚";
        return count.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
    }

    /// <summary>
    /// Writes every release as a version line followed by its notes in the current interface
    /// language, with a blank line between releases. The text is shown in a modal window owned by
    /// and centred on this one.
    /// </summary>
    private void ShowWhatsNew()
    {
        System.Text.StringBuilder text = new();
        foreach (Changelog.Release release in Changelog.Releases)
        {
            text.AppendLine($"v{release.Version}");
            foreach (string n in L10n.Current == UiLanguage.Ru ? release.Ru : release.En)
                text.AppendLine($"   •  {n}");
            text.AppendLine();
        }

        Window dialog = new()
        {
            Title = L10n.T("about.whatsNew"),
            Width = 520,
            Height = 560,
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = (Brush)FindResource("WindowBg")
        };
        ScrollViewer scroll = new()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(22, 18, 22, 18),
            Content = new TextBlock
            {
                Text = text.ToString(),
                Style = (Style)FindResource("SubText"),
                TextWrapping = TextWrapping.Wrap
            }
        };
        dialog.Content = scroll;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Opens the address through the shell's default handler and logs any failure instead of
    /// throwing.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { Log.Write("открытие ссылки: " + ex.Message); }
    }

    private void Add(UIElement element) => _content.Children.Add(element);
    /// <summary>
    /// Vertical spacing is an empty border of the given height added to the content column.
    /// </summary>
    private void Gap(double height) => _content.Children.Add(new Border { Height = height });

    private TextBlock Heading(string t) => new()
    {
        Text = t,
        Style = (Style)FindResource("TitleText")
    };
    private TextBlock Sub(string t) => new()
    {
        Text = t,
        Style = (Style)FindResource("SubText")
    };
    private TextBlock Hint(string t) => new()
    {
        Text = t,
        Style = (Style)FindResource("HintText")
    };
    private TextBlock SectionTitle(string t) => new()
    {
        Text = t,
        Style = (Style)FindResource("SectionTitleText")
    };
    private TextBlock ValueText(string t) => new()
    {
        Text = t,
        Style = (Style)FindResource("RowTitleText"),
        Foreground = (Brush)FindResource("TextSecondary")
    };
    private FrameworkElement PaddedText(string t) => new TextBlock
    {
        Text = t,
        Style = (Style)FindResource("RowSubText"),
        Margin = new Thickness(14, 10, 14, 10)
    };

    /// <summary>
    /// Stacks the rows inside a styled card with a hairline between neighbours but none before the
    /// first, so 3 rows give 5 children. The params collection accepts an array or a List.
    /// </summary>
    private FrameworkElement Card(params IReadOnlyList<FrameworkElement> rows)
    {
        StackPanel stack = new();
        for (int i = 0; i < rows.Count; i++)
        {
            if (i > 0) stack.Children.Add(new Border { Style = (Style)FindResource("Hairline") });
            stack.Children.Add(rows[i]);
        }

        Border card = new() { Style = (Style)FindResource("Card") };
        card.Child = stack;
        return Elevated(card);
    }

    /// <summary>
    /// The shadow border is added first, so the card draws above it in the same grid cell.
    /// </summary>
    private Grid Elevated(Border card)
    {
        Grid layer = new();
        layer.Children.Add(new Border { Style = (Style)FindResource("CardShadowLayer") });
        layer.Children.Add(card);
        return layer;
    }

    /// <summary>
    /// IsChecked is set in the initializer before the handlers are attached, so the initial value
    /// does not call onChange. A disabled row also dims its texts through LabeledRow.
    /// </summary>
    private FrameworkElement SwitchRow(string title, string? subtitle, bool value, Action<bool> onChange, bool enabled = true)
    {
        ToggleButton sw = new()
        {
            Style = (Style)FindResource("Switch"),
            IsChecked = value,
            IsEnabled = enabled,
            Margin = new Thickness(12, 0, 0, 0)
        };
        sw.Checked += (_, _) => onChange(true);
        sw.Unchecked += (_, _) => onChange(false);
        return LabeledRow(title, subtitle, sw, enabled);
    }

    private FrameworkElement ControlRow(string title, FrameworkElement control)
    {
        // This overwrites any margin the caller set on the control.
        control.Margin = new Thickness(12, 0, 0, 0);
        control.VerticalAlignment = VerticalAlignment.Center;
        return LabeledRow(title, null, control, true);
    }

    /// <summary>
    /// Title and optional subtitle on the left in a star column; the trailing control in an
    /// auto-sized column on the right. An empty or null subtitle adds no line, and disabled rows
    /// dim only the texts, to 0.55 opacity.
    /// </summary>
    private FrameworkElement LabeledRow(string title, string? subtitle, FrameworkElement trailing, bool enabled)
    {
        StackPanel texts = new() { VerticalAlignment = VerticalAlignment.Center };
        TextBlock titleText = new() { Text = title, Style = (Style)FindResource("RowTitleText") };
        texts.Children.Add(titleText);
        if (!string.IsNullOrEmpty(subtitle))
            texts.Children.Add(new TextBlock { Text = subtitle, Style = (Style)FindResource("RowSubText") });

        if (!enabled) texts.Opacity = 0.55;

        Grid row = new() { Margin = new Thickness(14, 10, 14, 10) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(texts, 0);
        Grid.SetColumn(trailing, 1);
        row.Children.Add(texts);
        row.Children.Add(trailing);
        return row;
    }

    /// <summary>
    /// Each button's margin is replaced with an 8-unit right gap.
    /// </summary>
    private FrameworkElement ButtonsRow(params FrameworkElement[] buttons)
    {
        StackPanel panel = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(14, 10, 14, 10) };
        foreach (FrameworkElement button in buttons)
        {
            button.Margin = new Thickness(0, 0, 8, 0);
            panel.Children.Add(button);
        }
        return panel;
    }

    /// <summary>
    /// Like ButtonsRow but without outer padding, for items placed directly in the content column.
    /// </summary>
    private FrameworkElement Row(params FrameworkElement[] items)
    {
        StackPanel panel = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (FrameworkElement item in items)
        {
            item.Margin = new Thickness(0, 0, 8, 0);
            panel.Children.Add(item);
        }
        return panel;
    }

    private Button Button(string text, Action onClick)
    {
        Button button = new() { Content = text, Style = (Style)FindResource("SoftButton") };
        button.Click += (_, _) => onClick();
        return button;
    }

    private Button AccentButton(string text, Action onClick)
    {
        Button button = new() { Content = text, Style = (Style)FindResource("AccentButton") };
        button.Click += (_, _) => onClick();
        return button;
    }

    /// <summary>
    /// As with SwitchRow, the initial state is set before the handlers exist, so only later toggles
    /// call onChange.
    /// </summary>
    private CheckBox Check(string text, bool value, Action<bool> onChange)
    {
        CheckBox check = new()
        {
            Content = text,
            IsChecked = value,
            Margin = new Thickness(0, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = (Brush)FindResource("TextPrimary")
        };
        check.Checked += (_, _) => onChange(true);
        check.Unchecked += (_, _) => onChange(false);
        return check;
    }

    private Slider VolumeSlider(double value, Action<double> onChange)
    {
        // The stored volume is clamped to 0..1 before display. ValueChanged is attached
        // afterwards, so the initial value is not reported back.
        Slider slider = new() { Style = (Style)FindResource("VolumeSlider"), Value = Math.Clamp(value, 0, 1) };
        slider.ValueChanged += (_, e) => onChange(e.NewValue);
        return slider;
    }

    /// <summary>
    /// Items and values are parallel lists: index 0 is "none" with an empty value, index 1 is the
    /// built-in sound under the optional custom label, and system sounds follow under their own
    /// names. A stored value not found selects "none".
    /// </summary>
    private ComboBox SoundPicker(string current, Action<string> onChange, string? ownSoundLabel = null)
    {
        ComboBox picker = new()
        {
            Style = (Style)FindResource("Picker"),
            MinWidth = 180,
            Width = 180
        };
        List<string> values = new();
        picker.Items.Add(L10n.T("sound.none")); values.Add("");
        picker.Items.Add(ownSoundLabel ?? L10n.T("sound.tyrypyry")); values.Add("tyrypyry");
        foreach (string system in Voice.Sounds.SystemSounds())
        {
            picker.Items.Add(system);
            values.Add(system);
        }
        int index = values.IndexOf(current);
        picker.SelectedIndex = index >= 0 ? index : 0;
        picker.SelectionChanged += (_, _) =>
        {
            if (picker.SelectedIndex >= 0 && picker.SelectedIndex < values.Count)
                onChange(values[picker.SelectedIndex]);
        };
        return picker;
    }

    private FrameworkElement WithPlay(FrameworkElement control, Action play)
    {
        Button listen = new()
        {
            Content = "▶",
            Style = (Style)FindResource("SoftButton"),
            Padding = new Thickness(9, 4, 9, 4),
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = L10n.T("sound.preview")
        };
        listen.Click += (_, _) => play();
        StackPanel row = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        row.Children.Add(control);
        row.Children.Add(listen);
        return row;
    }

    /// <summary>
    /// Mirrors the microphone picker: item 0 is the system default stored as an empty id, and
    /// device entries are shifted by one. Every change plays a short cue at the switching-sound
    /// volume so the new device can be heard.
    /// </summary>
    private ComboBox OutputPicker()
    {
        ComboBox picker = new()
        {
            Style = (Style)FindResource("Picker"),
            MinWidth = 220,
            Width = 220
        };
        picker.Items.Add(L10n.T("voice.micSystem"));
        List<Voice.AudioDevices.Device> devices = Voice.AudioDevices.Outputs();
        foreach (Voice.AudioDevices.Device d in devices) picker.Items.Add(d.Name);
        int index = devices.FindIndex(d => d.Id == _s.SoundDeviceId);
        picker.SelectedIndex = index >= 0 ? index + 1 : 0;
        picker.SelectionChanged += (_, _) =>
        {
            _s.SoundDeviceId = picker.SelectedIndex > 0 ? devices[picker.SelectedIndex - 1].Id : "";
            Voice.Sounds.Play(Voice.CueSynth.BoopData, _s.SoundVolume);
        };
        return picker;
    }

    /// <summary>
    /// Shows the bar at the current fraction scaled to 0–100 (0.42 → 42) and follows later progress
    /// through the dispatcher. The handler is unsubscribed when the bar unloads, which happens when
    /// Show clears the page.
    /// </summary>
    private void FollowProgress(ProgressBar bar, double current,
        Action<Action<double>> subscribe, Action<Action<double>> unsubscribe)
    {
        bar.Visibility = Visibility.Visible;
        bar.Value = current * 100;
        Action<double> onProgress = p => Dispatcher.BeginInvoke(() => bar.Value = p * 100);
        subscribe(onProgress);
        bar.Unloaded += (_, _) => unsubscribe(onProgress);
    }

    /// <summary>
    /// Renders the words as chips, each with a delete button that passes its own word to onDelete.
    /// An empty list shows the empty text instead. The result is wrapped as an elevated card.
    /// </summary>
    private FrameworkElement ChipsBox(IReadOnlyList<string> words, string emptyText, Action<string> onDelete)
    {
        WrapPanel panel = new() { Margin = new Thickness(12, 12, 12, 6) };
        if (words.Count == 0)
        {
            panel.Children.Add(new TextBlock { Text = emptyText, Style = (Style)FindResource("HintText") });
        }
        else
        {
            foreach (string word in words)
            {
                TextBlock label = new()
                {
                    Text = word,
                    Style = (Style)FindResource("RowTitleText"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Button del = new() { Style = (Style)FindResource("IconButton"), Margin = new Thickness(5, 0, 0, 0) };
                del.Click += (_, _) => onDelete(word);
                StackPanel inner = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
                inner.Children.Add(label);
                inner.Children.Add(del);
                panel.Children.Add(new Border { Style = (Style)FindResource("Chip"), Child = inner });
            }
        }
        Border card = new() { Style = (Style)FindResource("Card") };
        card.Child = panel;
        return Elevated(card);
    }
}
