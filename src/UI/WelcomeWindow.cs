/*
 * The welcome window, shown by itself on the first run and from About: a greeting, what the
 * program does, the dictation and switch hotkey pickers, a sandbox to try a fix in, the download
 * of the default speech model (the punctuated GigaAM v4, 1.0.16) with progress and cancel, and the
 * two permissions (administrator, microphone). Only the voice card is rebuilt when a download
 * starts or ends, so whatever was typed in the sandbox stays.
 */
using System.Windows;
using System.Windows.Controls;
using Tyrypyry.Core;
using Tyrypyry.Voice;

namespace Tyrypyry.UI;

public sealed class WelcomeWindow : Window
{
    private readonly StackPanel _content = new() { Margin = new Thickness(28, 24, 28, 24) };
    private readonly Border _voiceSlot = new();
    /// <summary>The model the welcome window offers: the default one, which punctuates.</summary>
    private static SpeechModel Model => ModelCatalog.GigaAmV4;

    public WelcomeWindow()
    {
        Title = "Тыры-пыры";
        Icon = AppIcons.Window;
        Width = 580; Height = 760; MinWidth = 480; MinHeight = 420;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "WindowBg");
        Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _content };

        Text("TitleText", L10n.T("wel.hi"));
        Text("SubText", L10n.T("wel.tagline"));
        Gap(4);
        Text("HintText", L10n.T("wel.menubar"));

        Section(L10n.T("wel.canTitle"));
        Add(Card(new[] { "wel.can1", "wel.can2", "wel.can3", "wel.can4" }
            .Select(k => Padded(new TextBlock { Text = "•  " + L10n.T(k), Style = Find("RowTitleText") })).ToArray()));

        Section(L10n.T("wel.keysTitle"));
        Add(Card(Row(L10n.T("wel.key1short"), null, new HotkeyPicker(HotkeyPicker.Kind.Voice)),
            Row(L10n.T("wel.key2short"), null, new HotkeyPicker(HotkeyPicker.Kind.Switch))));
        Gap(4);
        Text("HintText", L10n.T("wel.keysNote"));

        Section(L10n.T("wel.practiceTitle"));
        Text("HintText", L10n.T("wel.practiceHint"));
        Gap(6);
        Add(new TextBox { MinHeight = 64, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(6), FontSize = 14 });

        Section(L10n.T("wel.voiceTitle"));
        Text("SubText", L10n.T("wel.voiceBody"));
        Gap(8);
        Add(_voiceSlot);
        BuildVoiceCard();

        Section(L10n.T("wel.permTitle"));
        Text("SubText", L10n.T("wel.permBody"));
        Gap(8);
        bool admin = Autostart.IsElevated;
        Button allowAdmin = Button(admin ? "✓" : L10n.T("wel.allow"), false, () =>
        {
            AppSettings.Shared.RunAsAdmin = true;
            (Application.Current as App)?.RelaunchAsAdmin();
        });
        allowAdmin.IsEnabled = !admin;
        Add(Card(Row(L10n.T("wel.permAdminT"), L10n.T("wel.permAdminS"), allowAdmin),
            Row(L10n.T("wel.permMicT"), L10n.T("wel.permMicS"), Button(L10n.T("wel.allow"), false, AudioDevices.OpenMicrophonePrivacy))));

        Gap(20);
        StackPanel buttons = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        buttons.Children.Add(Button(L10n.T("wel.settings"), false, () => { (Application.Current as App)?.ShowSettings(); Close(); }));
        Button go = Button(L10n.T("wel.go"), true, Close);
        go.Margin = new Thickness(8, 0, 0, 0);
        buttons.Children.Add(go);
        Add(buttons);
        Gap(12);
        Text("HintText", L10n.T("wel.foot"));

        WindowTweaks.SuppressAltMenu(this);
        // Progress arrives from the download's thread; the bar is looked up again on the UI thread.
        Action<double> onProgress = p => Dispatcher.BeginInvoke(() => { if (_bar != null) _bar.Value = p * 100; });
        ModelDownloader.Shared.ProgressChanged += onProgress;
        // The hotkeys picked here are written to disk as the window closes, as the settings do.
        Closed += (_, _) => { ModelDownloader.Shared.ProgressChanged -= onProgress; AppSettings.Shared.Flush(); };
    }

    private ProgressBar? _bar;

    /// <summary>
    /// Three states, as in the settings: installed ("voice ready"), this model downloading (bar
    /// and cancel), or not installed (download; disabled while another model downloads).
    /// </summary>
    private void BuildVoiceCard()
    {
        _bar = null;
        FrameworkElement trailing;
        string note = Model.DisplayName + "  ·  " + Model.SizeText;
        StackPanel extra = new();
        if (Model.IsInstalled())
        {
            note = Model.DisplayName;
            trailing = new TextBlock { Text = L10n.T("wel.voiceReady"), Style = Find("RowTitleText"), Foreground = (System.Windows.Media.Brush)FindResource("Accent") };
        }
        else if (ModelDownloader.Shared.DownloadingId == Model.Id)
        {
            _bar = new ProgressBar { Height = 4, Margin = new Thickness(14, 0, 14, 10), Value = ModelDownloader.Shared.Progress * 100 };
            extra.Children.Add(_bar);
            Button cancel = Button(L10n.T("common.cancel"), false, () => ModelDownloader.Shared.Cancel());
            cancel.Click += (_, _) => cancel.IsEnabled = false;
            trailing = cancel;
        }
        else
        {
            Button download = Button(L10n.T("wel.voiceDownload"), true, Download);
            download.IsEnabled = !ModelDownloader.Shared.IsDownloading;
            trailing = download;
        }
        StackPanel stack = new();
        stack.Children.Add(Row(note, Model.Note, trailing));
        stack.Children.Add(extra);
        _voiceSlot.Child = Card(stack);
    }

    /// <summary>Downloads the model and makes it the default; a failure that was no cancel is reported.</summary>
    private async void Download()
    {
        if (ModelDownloader.Shared.IsDownloading) return;
        Task<bool> task = ModelDownloader.Shared.DownloadAsync(Model, _ => { });
        BuildVoiceCard();
        bool ok = await task;
        if (ok) AppSettings.Shared.VoiceModel = Model.Id;
        BuildVoiceCard();
        if (!ok && !ModelDownloader.Shared.LastCancelled)
            Banner.Show("Тыры-пыры", L10n.T("voice.downloadFailed"));
    }

    private Style Find(string key) => (Style)FindResource(key);
    private void Add(UIElement element) => _content.Children.Add(element);
    private void Gap(double height) => _content.Children.Add(new Border { Height = height });
    private void Text(string style, string text) => Add(new TextBlock { Text = text, Style = Find(style) });

    private void Section(string title)
    {
        Gap(16);
        Text("SectionTitleText", title);
    }

    private static FrameworkElement Padded(FrameworkElement element)
    {
        element.Margin = new Thickness(14, 8, 14, 8);
        return element;
    }

    /// <summary>Rows stacked in a card with a hairline between them, over its shadow layer.</summary>
    private FrameworkElement Card(params FrameworkElement[] rows)
    {
        StackPanel stack = new();
        for (int i = 0; i < rows.Length; i++)
        {
            if (i > 0) stack.Children.Add(new Border { Style = Find("Hairline") });
            stack.Children.Add(rows[i]);
        }
        Grid layer = new();
        layer.Children.Add(new Border { Style = Find("CardShadowLayer") });
        layer.Children.Add(new Border { Style = Find("Card"), Child = stack });
        return layer;
    }

    /// <summary>Title and optional subtitle on the left, the control on the right.</summary>
    private FrameworkElement Row(string title, string? subtitle, FrameworkElement trailing)
    {
        StackPanel texts = new() { VerticalAlignment = VerticalAlignment.Center };
        texts.Children.Add(new TextBlock { Text = title, Style = Find("RowTitleText") });
        if (!string.IsNullOrEmpty(subtitle)) texts.Children.Add(new TextBlock { Text = subtitle, Style = Find("RowSubText") });
        trailing.Margin = new Thickness(12, 0, 0, 0);
        trailing.VerticalAlignment = VerticalAlignment.Center;
        Grid row = new() { Margin = new Thickness(14, 10, 14, 10) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(trailing, 1);
        row.Children.Add(texts);
        row.Children.Add(trailing);
        return row;
    }

    private Button Button(string text, bool accent, Action onClick)
    {
        Button button = new() { Content = text, Style = Find(accent ? "AccentButton" : "SoftButton") };
        button.Click += (_, _) => onClick();
        return button;
    }
}
