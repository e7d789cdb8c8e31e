/*
 * One window per word list of the Exceptions page (1.0.20): a search box, an add box, the words
 * as a multi-select list, and a counter. Delete or the "delete selected" button removes the
 * selection. Every change goes through ExceptionStore, which saves the list file and raises
 * Changed; the window redraws on that event, so edits made in Notepad show up here as well.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tyrypyry.Core;

namespace Tyrypyry.UI;

public sealed class WordListWindow : Window
{
    /// <summary>The open window of each list; a second ShowFor brings it to the front.</summary>
    private static readonly Dictionary<WordListKind, WordListWindow> Open = new();

    private readonly WordListKind _kind;
    private readonly TextBox _search = new();
    private readonly TextBox _add = new();
    private readonly ListBox _list = new() { SelectionMode = SelectionMode.Extended };
    private readonly TextBlock _counter = new();
    private readonly TextBlock _empty = new();

    public static void ShowFor(WordListKind kind)
    {
        if (!Open.TryGetValue(kind, out WordListWindow? window))
        {
            window = new WordListWindow(kind);
            Open[kind] = window;
            window.Closed += (_, _) => Open.Remove(kind);
        }
        window.Show();
        if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
        window.Activate();
    }

    private WordListWindow(WordListKind kind)
    {
        _kind = kind;
        Title = L10n.T(kind switch
        {
            WordListKind.Ignored => "exc.title",
            WordListKind.ForceSwap => "force.title",
            WordListKind.Abbreviations => "abbr.title",
            _ => "learn.listTitle"
        });
        Icon = AppIcons.Window;
        Width = 420; Height = 560; MinWidth = 320; MinHeight = 360;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "WindowBg");

        _search.TextChanged += (_, _) => Refresh();
        _add.KeyDown += (_, e) => { if (e.Key == Key.Enter) AddWord(); };
        Button add = new() { Content = L10n.T("exc.addWord"), Style = (Style)FindResource("AccentButton"), Margin = new Thickness(8, 0, 0, 0) };
        add.Click += (_, _) => AddWord();
        DockPanel addRow = new() { Margin = new Thickness(0, 8, 0, 8) };
        DockPanel.SetDock(add, Dock.Right);
        addRow.Children.Add(add);
        addRow.Children.Add(WithPlaceholder(_add, L10n.T("exc.addPlaceholder")));

        _list.KeyDown += (_, e) => { if (e.Key == Key.Delete) DeleteSelected(); };
        _list.SetResourceReference(BackgroundProperty, "CardBg");
        _list.SetResourceReference(ForegroundProperty, "TextPrimary");
        _list.SetResourceReference(BorderBrushProperty, "CardBorder");
        _empty.Style = (Style)FindResource("HintText");
        _empty.Margin = new Thickness(10);
        _empty.IsHitTestVisible = false;
        Grid listArea = new();
        listArea.Children.Add(_list);
        listArea.Children.Add(_empty);

        Button delete = new() { Content = L10n.T("list.deleteSelected"), Style = (Style)FindResource("SoftButton") };
        delete.Click += (_, _) => DeleteSelected();
        _counter.Style = (Style)FindResource("RowSubText");
        _counter.VerticalAlignment = VerticalAlignment.Center;
        DockPanel bottom = new() { Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(delete, Dock.Right);
        bottom.Children.Add(delete);
        bottom.Children.Add(_counter);

        DockPanel root = new() { Margin = new Thickness(16) };
        FrameworkElement search = WithPlaceholder(_search, "🔍");
        TextBlock hint = new() { Text = L10n.T("list.hint"), Style = (Style)FindResource("HintText"), Margin = new Thickness(0, 8, 0, 0) };
        foreach (FrameworkElement top in new[] { search, addRow })
        {
            DockPanel.SetDock(top, Dock.Top);
            root.Children.Add(top);
        }
        DockPanel.SetDock(hint, Dock.Bottom);
        root.Children.Add(hint);
        DockPanel.SetDock(bottom, Dock.Bottom);
        root.Children.Add(bottom);
        root.Children.Add(listArea);
        Content = root;

        WindowTweaks.SuppressAltMenu(this);
        Refresh();
        // The store raises Changed from whatever thread saved or re-read the file.
        Action onChanged = () => Dispatcher.BeginInvoke(Refresh);
        ExceptionStore.Shared.Changed += onChanged;
        Closed += (_, _) => ExceptionStore.Shared.Changed -= onChanged;
    }

    private List<string> Words() => _kind switch
    {
        WordListKind.Ignored => ExceptionStore.Shared.IgnoredSorted,
        WordListKind.ForceSwap => ExceptionStore.Shared.ForceSwapSorted,
        WordListKind.Abbreviations => ExceptionStore.Shared.AbbreviationsSorted,
        _ => ExceptionStore.Shared.LearnedSorted
    };

    /// <summary>
    /// Shows the words that contain the search text (case-insensitive) and counts them: "Words: 12"
    /// without a search, "3 of 12 match" with one.
    /// </summary>
    private void Refresh()
    {
        List<string> all = Words();
        string query = _search.Text.Trim();
        List<string> shown = query.Length == 0 ? all : all.Where(w => w.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
        _list.ItemsSource = shown;
        _counter.Text = query.Length == 0
            ? string.Format(L10n.T("list.count"), all.Count)
            : string.Format(L10n.T("list.countFiltered"), shown.Count, all.Count);
        _empty.Text = L10n.T(_kind == WordListKind.Learned ? "learn.empty" : "exc.empty");
        _empty.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AddWord()
    {
        string word = _add.Text.Trim();
        if (word.Length == 0) return;
        switch (_kind)
        {
            case WordListKind.Ignored: ExceptionStore.Shared.AddIgnored(word); break;
            case WordListKind.ForceSwap: ExceptionStore.Shared.AddForceSwap(word); break;
            case WordListKind.Abbreviations: ExceptionStore.Shared.AddAbbreviation(word); break;
            default: ExceptionStore.Shared.AddLearned(word); break;
        }
        _add.Clear();
    }

    private void DeleteSelected()
    {
        foreach (string word in _list.SelectedItems.Cast<string>().ToList())
        {
            switch (_kind)
            {
                case WordListKind.Ignored: ExceptionStore.Shared.RemoveIgnored(word); break;
                case WordListKind.ForceSwap: ExceptionStore.Shared.RemoveForceSwap(word); break;
                case WordListKind.Abbreviations: ExceptionStore.Shared.RemoveAbbreviation(word); break;
                default: ExceptionStore.Shared.RemoveLearned(word); break;
            }
        }
    }

    /// <summary>
    /// Lays a grey hint over an empty text box (WPF text boxes have no placeholder of their own);
    /// the hint lets clicks through and hides as soon as there is text.
    /// </summary>
    internal static FrameworkElement WithPlaceholder(TextBox box, string placeholder)
    {
        box.Padding = new Thickness(4, 3, 4, 3);
        box.VerticalContentAlignment = VerticalAlignment.Center;
        TextBlock hint = new()
        {
            Text = placeholder,
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false,
            Foreground = System.Windows.Media.Brushes.Gray
        };
        box.TextChanged += (_, _) => hint.Visibility = box.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        Grid grid = new();
        grid.Children.Add(box);
        grid.Children.Add(hint);
        return grid;
    }
}
