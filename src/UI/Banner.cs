/*
 * Shows one corner notice at a time. The static Show moves onto the WPF dispatcher, closes any
 * banner still on screen through the shared _current field, builds a new window and calls Display
 * to place it, fade it in and start an optional timer. Every way out goes through CloseNow: the
 * timer, a click on the card or an action button. CloseNow clears _current only if it still points
 * at this banner, then fades the window out before closing it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Tyrypyry.UI;

/// <summary>
/// Always-on-top notification chit in the top-right corner of the work area:
/// it fades in, then goes away by itself (or on click / when an action is
/// picked). The dismissal fades too, cause a chit just vanishing is a tad jarring.
/// </summary>
public sealed class Banner : Window
{
    /// <summary>One button of a banner's action row.</summary>
    public sealed record Action(string Title, bool Accent, System.Action Handler);
    /// <summary>
    /// Holds the banner now on screen, or null. It is set only inside the dispatcher callback,
    /// after the old banner has been told to close.
    /// </summary>
    static Banner? _current;
    /// <summary>Shows a banner. Replaces any banner that is still showing, thereby.</summary>
    public static void Show(string title, string body, double autoDismissSeconds = 4.0, IReadOnlyList<Action>? actions = null)
    {
        if (Application.Current is null) return;
        // Invoke blocks the caller until the banner is built, so Show can be called from any
        // thread. Without an Application it does nothing.
        Application.Current.Dispatcher.Invoke(() =>
        {
            _current?.CloseNow();
            _current = new Banner(title, body, actions);
            _current.Display(autoDismissSeconds, hasActions: actions is { Count: > 0 });
        });
    }

    DispatcherTimer? _autoClose;
    const double BannerWidth = 360;
    const double CardPadding = 16;
    /// <summary>
    /// This is the card's inner width: 360, minus 16 padding on each side, minus the 1-unit border
    /// on each side, gives 326. A button is capped at that width so it never grows wider than the
    /// card.
    /// </summary>
    const double ContentWidth = 326;

    Banner(string title, string body, IReadOnlyList<Action>? actions)
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        Topmost = true;
        ShowActivated = false;  // a toast never takes the focus from the text being typed
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.Height;
        Width = BannerWidth;

        Border card = new()
        {
            CornerRadius = new CornerRadius(12),
            Background = (Brush)FindResource("CardBg"),
            BorderBrush = (Brush)FindResource("CardBorder"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(CardPadding, 14, CardPadding, 14),
            Effect = new DropShadowEffect { BlurRadius = 18, ShadowDepth = 3, Opacity = 0.28, Direction = 270 },
        };
        StackPanel stack = new();
        stack.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)FindResource("TextPrimary"),
            TextWrapping = TextWrapping.Wrap,
        });
        if (!string.IsNullOrEmpty(body))
        {
            stack.Children.Add(new TextBlock
            {
                Text = body,
                FontSize = 12.5,
                Margin = new Thickness(0, 5, 0, 0),
                Foreground = (Brush)FindResource("TextSecondary"),
                TextWrapping = TextWrapping.Wrap,
            });
        }

        if (actions is { Count: > 0 })
        {
            WrapPanel row = new() { Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            foreach (Action action in actions)
            {
                Button button = new()
                {
                    Content = new TextBlock { Text = action.Title, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center },
                    MaxWidth = ContentWidth,
                    Margin = new Thickness(8, 4, 0, 0),
                    Style = (Style)FindResource(action.Accent ? "AccentButton" : "SoftButton"),
                };
                // CloseNow runs before the handler and clears _current first. A handler that shows
                // another banner therefore doesn't get that new banner closed.
                button.Click += (_, _) => { CloseNow(); action.Handler(); };
                row.Children.Add(button);
            }
            stack.Children.Add(row);
        }

        card.Child = stack;
        Content = card;
        MouseLeftButtonDown += (_, _) => CloseNow();
    }


    void Display(double autoDismissSeconds, bool hasActions)
    {
        Rect work = SystemParameters.WorkArea;
        // Pins the card 16 units in from the right and top of the work area. With the work area's
        // right edge at 1920, Left is 1920 - 360 - 16 = 1544.
        Left = work.Right - Width - CardPadding;
        Top = work.Top + CardPadding;
        Opacity = 0;
        Show();
        BeginAnimation(Window.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(160)));

        // A zero or negative time leaves the banner up until it is clicked or an action is picked.
        // So does a row of buttons: the user must have the time to pick one.
        if (hasActions) return;
        if (autoDismissSeconds <= 0) return;
        _autoClose = new DispatcherTimer { Interval = TimeSpan.FromSeconds(autoDismissSeconds) };
        _autoClose.Tick += (_, _) => CloseNow();
        _autoClose.Start();
    }




    void CloseNow()
    {
        _autoClose?.Stop();
        if (ReferenceEquals(_current, this)) _current = null;
        // The fade starts from the current opacity, so a banner closed mid fade-in doesn't jump to
        // full first. This animation replaces the fade-in.
        System.Windows.Media.Animation.DoubleAnimation fade = new(Opacity, 0, TimeSpan.FromMilliseconds(140));
        fade.Completed += (_, _) => { try { Close(); } catch { /* gone anyway */ } };
        BeginAnimation(Window.OpacityProperty, fade);
    }
}
