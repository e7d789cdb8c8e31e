/*
 * Offers a small menu near the cursor for one word. Each button runs its ExceptionStore call,
 * shows a confirming Banner, then closes the popup. The static Show moves onto the dispatcher and
 * keeps one popup at a time in _current. Display places and activates the window, and losing focus
 * or pressing Escape closes it through CloseNow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Tyrypyry.Core;

namespace Tyrypyry.UI;

/// <summary>
/// Right-click menu for a word: "don't change this word" (plus "don't
/// abbreviate this stem" for spelled-out ones). Same always-on-top chit as
/// <see cref="Banner"/>, though this one closes when you click away or press Escape.
/// </summary>
public sealed class ExceptionPopup : Window
{
    static ExceptionPopup? _current;

    /// <summary><paramref name="screenPoint"/> is in physical pixels, like <see cref="System.Windows.Forms.Cursor.Position"/>.</summary>
    public static void Show(string word, Point screenPoint)
    {
        if (Application.Current is null || word.Length == 0) return;
        Application.Current.Dispatcher.Invoke(() =>
        {
            _current?.CloseNow();
            _current = new ExceptionPopup(word);
            _current.Display(screenPoint);
        });
    }

    ExceptionPopup(string word)
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        Topmost = true;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;

        Button ignore = MenuItem(string.Format(L10n.T("exc.rightClickAdd"), word), () =>
        {
            ExceptionStore.Shared.AddIgnored(word);
            Banner.Show("Тыры-пыры", string.Format(L10n.T("exc.rightClickAdded"), word));
        });
        StackPanel stack = new();
        stack.Children.Add(ignore);
        // The second item appears only when ExceptionStore.TryAbbreviationStem yields a stem. Its
        // label shows the stem in upper case plus three sample forms made by appending fixed
        // suffixes to it.
        if (ExceptionStore.TryAbbreviationStem(word, out string stem))
        {
            string upper = stem.ToUpperInvariant();
            string example = $"{stem}шник, {stem}шный, {stem}шка";
            Button abbreviate = MenuItem(string.Format(L10n.T("exc.rightClickAbbr"), upper, example), () =>
            {
                ExceptionStore.Shared.AddAbbreviation(stem);
                Banner.Show("Тыры-пыры", string.Format(L10n.T("exc.rightClickAbbrAdded"), upper));
            });
            abbreviate.Margin = new Thickness(0, 2, 0, 0);
            stack.Children.Add(abbreviate);
        }

        Border card = new()
        {
            CornerRadius = new CornerRadius(10),
            Background = (Brush)FindResource("CardBg"),
            BorderBrush = (Brush)FindResource("CardBorder"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(4),
            Effect = new DropShadowEffect { BlurRadius = 16, ShadowDepth = 2, Opacity = 0.30, Direction = 270 },
            Child = stack,
        };
        Content = card;

        // Clicking anywhere outside deactivates the window, which closes it the way a menu would.
        Deactivated += (_, _) => CloseNow();
        PreviewKeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) CloseNow(); };
    }

    Button MenuItem(string text, Action onClick)
    {
        Button button = new()
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 },
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Style = (Style)FindResource("SoftButton"),
        };
        // The action runs before the popup closes. The banner it shows is a separate window, so
        // closing here doesn't touch it.
        button.Click += (_, _) => { onClick(); CloseNow(); };
        return button;
    }

    void Display(Point screenPoint)
    {
        Rect work = SystemParameters.WorkArea;
        // The point comes in physical pixels and Left/Top are in device-independent units, so it
        // is divided by the display scale first (at 150 %, pixel 1500 is unit 1000).
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        // Puts the popup 4 units right of the point, but no further right than 300 in from the
        // work area's right edge, matching the text's MaxWidth. For example, X 1900 on a work area
        // ending at 1920 gives min(1904, 1620) = 1620. Top is clamped the same way against 60 from
        // the bottom.
        Left = Math.Min(screenPoint.X / dpi.DpiScaleX + 4, Math.Max(work.Left, work.Right - 300));
        Top = Math.Min(screenPoint.Y / dpi.DpiScaleY + 4, Math.Max(work.Top, work.Bottom - 60));
        Show();
        // Activate gives the popup focus, which Escape needs, and which Deactivated needs in order
        // to fire when the user clicks away.
        Activate();
    }
    void CloseNow()
    {
        if (ReferenceEquals(_current, this)) _current = null;
        // Close can be reached from several paths: a button, Escape or deactivation. Any exception
        // it throws is swallowed.
        try { Close(); } catch { /* gone anyway */ }
    }
}
