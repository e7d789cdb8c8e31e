/*
 * The dictation history window (hist.* strings): the entries of VoiceHistory, newest first, with a
 * search box; a double click or the copy button puts the text on the clipboard; delete removes the
 * selected entries. Record / stop drives the same dictation as the hotkey, so the phrase lands in
 * the list. "Keep on top" pins the window; its translucency is kept in the settings and read back
 * when it opens (1.0.16). WPF windows with the system frame cannot be translucent by Opacity, so
 * the window is made a layered window with a constant alpha.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Tyrypyry.Core;
using Tyrypyry.Voice;

namespace Tyrypyry.UI;

public sealed class VoiceHistoryWindow : Window
{
    /// <summary>Settings key of the window's opacity, 0.3 … 1.</summary>
    private const string OpacityKey = "HistoryOpacity";

    private readonly TextBox _search = new();
    private readonly ListBox _list = new() { SelectionMode = SelectionMode.Extended };
    private readonly TextBlock _empty = new();
    private readonly Button _record;

    public VoiceHistoryWindow()
    {
        Title = L10n.T("hist.title");
        Icon = AppIcons.Window;
        Width = 460; Height = 560; MinWidth = 360; MinHeight = 320;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "WindowBg");

        _search.TextChanged += (_, _) => Refresh();
        _list.SetResourceReference(BackgroundProperty, "CardBg");
        _list.SetResourceReference(BorderBrushProperty, "CardBorder");
        _list.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);
        _list.MouseDoubleClick += (_, _) => Copy();
        _list.KeyDown += (_, e) => { if (e.Key == Key.Delete) DeleteSelected(); };
        _empty.Text = L10n.T("hist.empty");
        _empty.Style = (Style)FindResource("HintText");
        _empty.Margin = new Thickness(10);
        _empty.IsHitTestVisible = false;
        Grid listArea = new();
        listArea.Children.Add(_list);
        listArea.Children.Add(_empty);

        _record = Button("", true, ToggleRecording);
        StackPanel buttons = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
        foreach (Button b in new[]
        {
            _record,
            Button(L10n.T("hist.copy"), false, Copy),
            Button(L10n.T("hist.del"), false, DeleteSelected),
            Button(L10n.T("hist.settings"), false, () => (Application.Current as App)?.ShowSettings(SettingsSection.Voice)),
        })
        {
            b.Margin = new Thickness(0, 0, 8, 0);
            buttons.Children.Add(b);
        }

        CheckBox pin = new() { Content = L10n.T("hist.pin"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 16, 0) };
        pin.SetResourceReference(ForegroundProperty, "TextPrimary");
        pin.Checked += (_, _) => Topmost = true;
        pin.Unchecked += (_, _) => Topmost = false;
        double opacity = Math.Clamp(AppSettings.Shared.Raw.GetDouble(OpacityKey, 1.0), 0.3, 1.0);
        Slider translucency = new() { Style = (Style)FindResource("VolumeSlider"), Minimum = 0.3, Width = 120, Value = opacity };
        translucency.ValueChanged += (_, e) =>
        {
            AppSettings.Shared.Raw.Set(OpacityKey, e.NewValue);
            ApplyOpacity(e.NewValue);
        };
        StackPanel options = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
        options.Children.Add(pin);
        options.Children.Add(new TextBlock { Text = L10n.T("hist.translucent"), Style = (Style)FindResource("RowSubText"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        options.Children.Add(translucency);

        TextBlock hint = new() { Text = L10n.T("hist.hint"), Style = (Style)FindResource("HintText"), Margin = new Thickness(0, 8, 0, 0) };
        FrameworkElement search = WordListWindow.WithPlaceholder(_search, L10n.T("hist.search"));
        search.Margin = new Thickness(0, 0, 0, 8);
        DockPanel root = new() { Margin = new Thickness(14) };
        DockPanel.SetDock(search, Dock.Top);
        root.Children.Add(search);
        foreach (FrameworkElement bottom in new FrameworkElement[] { hint, options, buttons })
        {
            DockPanel.SetDock(bottom, Dock.Bottom);
            root.Children.Add(bottom);
        }
        root.Children.Add(listArea);
        Content = root;

        WindowTweaks.SuppressAltMenu(this);
        SourceInitialized += (_, _) => ApplyOpacity(opacity);
        // Entries that aged past the retention since the last phrase are dropped before they show.
        VoiceHistory.Shared.ApplyRetention();
        Refresh();
        ShowRecording();
        // Both events come from the recognition and storage threads.
        Action onChanged = () => Dispatcher.BeginInvoke(Refresh);
        Action<string?> onStatus = _ => Dispatcher.BeginInvoke(ShowRecording);
        VoiceHistory.Shared.Changed += onChanged;
        VoiceController.Shared.StatusChanged += onStatus;
        Closed += (_, _) =>
        {
            VoiceHistory.Shared.Changed -= onChanged;
            VoiceController.Shared.StatusChanged -= onStatus;
            AppSettings.Shared.Flush();
        };
    }

    /// <summary>The entries whose text contains the search text (case-insensitive), each as time over text.</summary>
    private void Refresh()
    {
        IReadOnlyList<VoiceHistory.Entry> all = VoiceHistory.Shared.Entries();
        string query = _search.Text.Trim();
        _list.Items.Clear();
        foreach (VoiceHistory.Entry entry in all)
        {
            if (query.Length > 0 && !entry.Text.Contains(query, StringComparison.OrdinalIgnoreCase)) continue;
            StackPanel item = new() { Margin = new Thickness(4, 5, 4, 5), Tag = entry };
            item.Children.Add(new TextBlock { Text = entry.Time.ToString("g"), Style = (Style)FindResource("RowSubText") });
            item.Children.Add(new TextBlock { Text = entry.Text, Style = (Style)FindResource("RowTitleText") });
            _list.Items.Add(item);
        }
        _empty.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private List<VoiceHistory.Entry> Selected() =>
        _list.SelectedItems.OfType<FrameworkElement>().Select(i => (VoiceHistory.Entry)i.Tag).ToList();

    /// <summary>The selected entries' texts, one per line, go to the clipboard.</summary>
    private void Copy()
    {
        List<VoiceHistory.Entry> selected = Selected();
        if (selected.Count == 0) return;
        try { Clipboard.SetText(string.Join(Environment.NewLine, selected.Select(e => e.Text))); }
        catch (Exception ex) { Log.Write("история: не скопировано — " + ex.Message); }
    }

    private void DeleteSelected()
    {
        foreach (VoiceHistory.Entry entry in Selected()) VoiceHistory.Shared.Delete(entry);
    }

    /// <summary>Starts dictation, or ends the one that records; the phrase goes to the history as any other.</summary>
    private void ToggleRecording()
    {
        if (VoiceController.Shared.IsRecording) VoiceController.Shared.End();
        else VoiceController.Shared.Begin();
    }

    private void ShowRecording() => _record.Content = L10n.T(VoiceController.Shared.IsRecording ? "hist.recStop" : "hist.rec");

    private Button Button(string text, bool accent, Action onClick)
    {
        Button button = new() { Content = text, Style = (Style)FindResource(accent ? "AccentButton" : "SoftButton") };
        button.Click += (_, _) => onClick();
        return button;
    }

    private void ApplyOpacity(double opacity)
    {
        IntPtr hwnd = new WindowInteropHelper(this).Handle;
        if (hwnd == IntPtr.Zero) return;
        Win32.SetWindowLong(hwnd, Win32.GWL_EXSTYLE, Win32.GetWindowLong(hwnd, Win32.GWL_EXSTYLE) | Win32.WS_EX_LAYERED);
        Win32.SetLayeredWindowAttributes(hwnd, 0, (byte)Math.Round(opacity * 255), Win32.LWA_ALPHA);
    }
}
