/*
 * Shows the snippet pairs from the shared SnippetStore as an editable two-column grid, with Add
 * and Delete buttons below it. Each edit, addition or removal calls Save, which rebuilds the whole
 * snippet set from the current rows and hands it to the store. Item raises change notifications,
 * and the bindings update on PropertyChanged, so rows follow each keystroke in a cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tyrypyry.Core;

namespace Tyrypyry.UI;

/// <summary>
/// Table editor for user voice snippets. Reads and writes the shared
/// <see cref="SnippetStore"/>.
/// </summary>
public sealed class SnippetsEditor : StackPanel
{
    /// <summary>
    /// Row model. Each setter raises PropertyChanged, even when the new value equals the old one.
    /// </summary>
    public sealed class Item : INotifyPropertyChanged
    {
        private string _trigger = "";
        private string _expansion = "";

        public string Trigger { get => _trigger; set { _trigger = value; Changed(nameof(Trigger)); } }
        public string Expansion { get => _expansion; set { _expansion = value; Changed(nameof(Expansion)); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void Changed(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private readonly DataGrid _grid;
    private readonly ObservableCollection<Item> _items = new();

    public SnippetsEditor()
    {
        // The initial rows are added before the CollectionChanged handler is attached, so loading
        // them does not call Save.
        foreach (var (trigger, expansion) in SnippetStore.Shared.Pairs())
            _items.Add(new Item { Trigger = trigger, Expansion = expansion });

        // Built-in row adding and deleting are turned off, so rows change only through the Add and
        // Delete buttons.
        _grid = new DataGrid
        {
            ItemsSource = _items,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserResizeRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
        };
        _grid.Columns.Add(new DataGridTextColumn
        {
            Header = L10n.T("snip.colTrigger"),
            Binding = new System.Windows.Data.Binding("Trigger") { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        _grid.Columns.Add(new DataGridTextColumn
        {
            Header = L10n.T("snip.colExpansion"),
            Binding = new System.Windows.Data.Binding("Expansion") { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
            Width = new DataGridLength(2, DataGridLengthUnitType.Star),
        });

        _grid.HorizontalGridLinesBrush = (Brush)FindResource("Separator");
        _grid.BorderBrush = (Brush)FindResource("CardBorder");
        _grid.BorderThickness = new Thickness(1);
        _grid.Background = (Brush)FindResource("CardBg");
        _grid.RowBackground = (Brush)FindResource("CardBg");
        _grid.Foreground = (Brush)FindResource("TextPrimary");
        _grid.MinHeight = 220;
        _grid.MaxHeight = 320;
        _grid.FontSize = 13;
        // Muted header strips instead of WPF's default grey slabs.
        _grid.ColumnHeaderStyle = (Style)FindResource("GridHeader");
        _grid.CellStyle = (Style)FindResource("GridCell");
        _grid.RowStyle = (Style)FindResource("GridRow");
        // Persist on edits.
        _grid.CellEditEnding += (_, _) => Dispatcher.BeginInvoke(Save);
        // Adding a blank row also triggers Save, but Save skips that row until both of its cells
        // hold text.
        _items.CollectionChanged += (_, _) => Save();

        Children.Add(_grid);

        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };

        var add = new Button { Content = L10n.T("snip.add"), Style = (Style)FindResource("SoftButton") };
        add.Click += (_, _) =>
        {
            var item = new Item { Trigger = "", Expansion = "" };
            _items.Add(item);
            _grid.SelectedItem = item;
            _grid.ScrollIntoView(item);
            // Makes the new row's trigger cell current so that BeginEdit opens it for typing at
            // once.
            _grid.CurrentCell = new DataGridCellInfo(item, _grid.Columns[0]);
            _grid.BeginEdit();
        };
        row.Children.Add(add);

        var del = new Button { Content = L10n.T("snip.del"), Style = (Style)FindResource("SoftButton"), Margin = new Thickness(8, 0, 0, 0) };
        del.Click += (_, _) =>
        {
            // Does nothing when no row is selected.
            if (_grid.SelectedItem is Item item)
                _items.Remove(item);
        };
        row.Children.Add(del);

        Children.Add(row);
    }

    /// <summary>
    /// Replaces the stored snippets with the rows in grid order, skipping any row whose trigger or
    /// expansion is empty after trimming.
    /// </summary>
    private void Save()
    {
        // When two rows share a trigger, the later row wins.
        var dict = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var item in _items)
        {
            // Only the stored copy is trimmed, and the grid keeps the text as typed. For example,
            // rows ("brb", "be right back") and (" brb ", "back soon") both trim to "brb", so the
            // store keeps "back soon".
            var trigger = item.Trigger.Trim();
            var expansion = item.Expansion.Trim();
            if (trigger.Length == 0 || expansion.Length == 0)
                continue;
            dict[trigger] = expansion;
        }
        SnippetStore.Shared.SetAll(dict);
    }
}
