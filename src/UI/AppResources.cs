/*
 * The named styles every window looks up (FindResource / Style = …), made in code and put into the
 * Application's resource dictionary at start. Colours are never fixed here: each setter refers to
 * a ThemeManager brush (WindowBg, CardBg, TextPrimary, Accent…) as a dynamic resource, so a theme
 * switch, which replaces those brushes, repaints every styled control. Buttons, switches and
 * sidebar rows get small templates of their own; everything else keeps the stock WPF look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Tyrypyry.UI;

/// <summary>
/// Each call builds fresh Style and template objects and writes them into the dictionary under
/// fixed keys, so calling it again on the same dictionary replaces the earlier entries.
/// </summary>
public static class AppResources
{
    /// <summary>Adds every style under its key; ThemeManager.Apply adds the brushes they refer to.</summary>
    public static void AddTo(ResourceDictionary r)
    {
        // SoftButton is the base style of AccentButton and IconButton. They inherit its template,
        // padding and cursor and restate only the setters they change; a setter in the derived
        // style wins over the base setter for the same property.
        Style soft = Make(typeof(Button),
            new Setter(Control.TemplateProperty, ButtonTemplate()),
            new Setter(Control.BackgroundProperty, Dyn("ControlBg")),
            new Setter(Control.BorderBrushProperty, Dyn("ControlBorder")),
            new Setter(Control.BorderThicknessProperty, new Thickness(1)),
            new Setter(Control.ForegroundProperty, Dyn("TextPrimary")),
            new Setter(Control.PaddingProperty, new Thickness(12, 5, 12, 5)),
            new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
        // The same instance stays in the local variable so the two derived styles below can use it
        // as their BasedOn.
        r["SoftButton"] = soft;
        // The foreground is the stock White brush rather than a theme key, so accent buttons keep
        // white text in every theme; only the fill and border follow the Accent brush.
        r["AccentButton"] = Make(typeof(Button), soft,
            new Setter(Control.BackgroundProperty, Dyn("Accent")),
            new Setter(Control.BorderBrushProperty, Dyn("Accent")),
            new Setter(Control.ForegroundProperty, Brushes.White));
        // A delete cross: the buttons that use it carry no content of their own.
        r["IconButton"] = Make(typeof(Button), soft,
            new Setter(ContentControl.ContentProperty, "✕"),
            new Setter(Control.BackgroundProperty, Brushes.Transparent),
            new Setter(Control.BorderThicknessProperty, new Thickness(0)),
            new Setter(Control.ForegroundProperty, Dyn("TextSecondary")),
            new Setter(Control.FontSizeProperty, 11.0),
            new Setter(Control.PaddingProperty, new Thickness(5, 2, 5, 2)));

        // The picker sets only spacing and height. The ComboBox keeps its stock template, so no
        // theme brush reaches it from here.
        r["Picker"] = Make(typeof(ComboBox),
            new Setter(Control.PaddingProperty, new Thickness(8, 4, 8, 4)),
            new Setter(FrameworkElement.MinHeightProperty, 28.0),
            new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));

        // Worked sizes for 38×22: the knob is 22−6 = 16 square with a 3 margin (3+16+3 = 22), so
        // moving it from left to right alignment shifts it 38−22 = 16 units.
        r["Switch"] = Make(typeof(ToggleButton),
            new Setter(Control.TemplateProperty, SwitchTemplate(38, 22, dayNight: false)),
            new Setter(FrameworkElement.CursorProperty, Cursors.Hand),
            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
        // For 52×28 the knob is 22 square, the track's corner radius is 14, and the knob travels
        // 52−28 = 24 units.
        r["DayNightSwitch"] = Make(typeof(ToggleButton),
            new Setter(Control.TemplateProperty, SwitchTemplate(52, 28, dayNight: true)),
            new Setter(FrameworkElement.CursorProperty, Cursors.Hand),
            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));

        // Rows are RadioButtons, so rows sharing a group keep only one checked. A null
        // FocusVisualStyle removes the dashed keyboard-focus rectangle, leaving the Checked
        // trigger of SidebarTemplate as the only highlight.
        r["SidebarRow"] = Make(typeof(RadioButton),
            new Setter(Control.TemplateProperty, SidebarTemplate()),
            new Setter(Control.ForegroundProperty, Dyn("TextPrimary")),
            new Setter(Control.FontSizeProperty, 13.5),
            new Setter(FrameworkElement.FocusVisualStyleProperty, null),
            new Setter(FrameworkElement.CursorProperty, Cursors.Hand));

        r["Card"] = Make(typeof(Border),
            new Setter(Border.BackgroundProperty, Dyn("CardBg")),
            new Setter(Border.BorderBrushProperty, Dyn("CardBorder")),
            new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(10)));
        // Sits under the card in the same grid cell; only its shadow shows around the card.
        var shadow = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.12, Direction = 270 };
        // The effect is frozen, so this single instance can be shared by every border that takes
        // the style.
        shadow.Freeze();
        // The background is needed even though the card covers it: DropShadowEffect casts its
        // shadow from the element's opaque pixels, so a transparent border would cast none.
        r["CardShadowLayer"] = Make(typeof(Border),
            new Setter(Border.BackgroundProperty, Dyn("CardBg")),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
            new Setter(UIElement.EffectProperty, shadow));
        // A 1-unit-tall line in the Separator brush, inset 14 on both sides.
        r["Hairline"] = Make(typeof(Border),
            new Setter(FrameworkElement.HeightProperty, 1.0),
            new Setter(Border.BackgroundProperty, Dyn("Separator")),
            new Setter(FrameworkElement.MarginProperty, new Thickness(14, 0, 14, 0)));
        r["Chip"] = Make(typeof(Border),
            new Setter(Border.BackgroundProperty, Dyn("ChipBg")),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
            new Setter(Border.PaddingProperty, new Thickness(10, 3, 4, 3)),
            new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 6)));

        // Every text style made by Text wraps; the six styles differ only in size, brush key,
        // weight and margin.
        r["TitleText"] = Text(20, "TextPrimary", FontWeights.SemiBold, new Thickness(0, 0, 0, 4));
        r["SubText"] = Text(13, "TextSecondary", FontWeights.Normal, new Thickness(0));
        r["HintText"] = Text(12, "TextTertiary", FontWeights.Normal, new Thickness(2, 0, 0, 0));
        r["SectionTitleText"] = Text(13, "TextSecondary", FontWeights.SemiBold, new Thickness(2, 6, 0, 6));
        r["RowTitleText"] = Text(13.5, "TextPrimary", FontWeights.Normal, new Thickness(0));
        r["RowSubText"] = Text(12, "TextSecondary", FontWeights.Normal, new Thickness(0, 2, 0, 0));

        // The range is 0..1. IsMoveToPointEnabled makes a click on the track jump the thumb to
        // that point instead of stepping by LargeChange. VoiceHistoryWindow reuses this style for
        // its translucency slider and sets Minimum = 0.3 locally; a local value beats a style
        // setter.
        r["VolumeSlider"] = Make(typeof(Slider),
            new Setter(RangeBase.MinimumProperty, 0.0),
            new Setter(RangeBase.MaximumProperty, 1.0),
            new Setter(RangeBase.SmallChangeProperty, 0.05),
            new Setter(RangeBase.LargeChangeProperty, 0.1),
            new Setter(Slider.IsMoveToPointEnabledProperty, true),
            new Setter(FrameworkElement.WidthProperty, 160.0),
            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));

        r["GridHeader"] = Make(typeof(DataGridColumnHeader),
            new Setter(Control.BackgroundProperty, Dyn("ChipBg")),
            new Setter(Control.ForegroundProperty, Dyn("TextSecondary")),
            new Setter(Control.BorderBrushProperty, Dyn("Separator")),
            new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
            new Setter(Control.PaddingProperty, new Thickness(8, 5, 8, 5)),
            new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
        // Cells drop their border and take a transparent background, so the row's CardBg shows
        // through.
        Style cell = Make(typeof(DataGridCell),
            new Setter(Control.BorderThicknessProperty, new Thickness(0)),
            new Setter(Control.BackgroundProperty, Brushes.Transparent),
            new Setter(Control.ForegroundProperty, Dyn("TextPrimary")));
        // A selected cell takes the AccentDim fill and keeps the TextPrimary foreground.
        cell.Triggers.Add(new Trigger
        {
            Property = DataGridCell.IsSelectedProperty, Value = true,
            Setters = { new Setter(Control.BackgroundProperty, Dyn("AccentDim")), new Setter(Control.ForegroundProperty, Dyn("TextPrimary")) }
        });
        r["GridCell"] = cell;
        // Rows are painted CardBg and are at least 26 tall.
        r["GridRow"] = Make(typeof(DataGridRow),
            new Setter(Control.BackgroundProperty, Dyn("CardBg")),
            new Setter(FrameworkElement.MinHeightProperty, 26.0));
    }

    /// <summary>
    /// A DynamicResourceExtension as a setter value is resolved on each styled element and updated
    /// when the key's brush is replaced; this is what lets a theme switch repaint without
    /// rebuilding any style.
    /// </summary>
    private static DynamicResourceExtension Dyn(string key) => new(key);

    private static Style Make(Type target, params Setter[] setters) => Make(target, null, setters);

    /// <summary>
    /// A null basedOn gives a style with no base.
    /// </summary>
    private static Style Make(Type target, Style? basedOn, params Setter[] setters)
    {
        Style style = new(target, basedOn);
        foreach (Setter s in setters) style.Setters.Add(s);
        return style;
    }

    /// <summary>
    /// The brush is passed as a resource key, not a brush, so the text follows theme changes like
    /// every other Dyn setter.
    /// </summary>
    private static Style Text(double size, string brush, FontWeight weight, Thickness margin) => Make(typeof(TextBlock),
        new Setter(TextBlock.FontSizeProperty, size),
        new Setter(TextBlock.ForegroundProperty, Dyn(brush)),
        new Setter(TextBlock.FontWeightProperty, weight),
        new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
        new Setter(FrameworkElement.MarginProperty, margin));

    /// <summary>A rounded border around the content; dimmer while hovered, pressed or disabled.</summary>
    private static ControlTemplate ButtonTemplate()
    {
        // The border's brushes, thickness and padding come from TemplateBindings to the button's
        // own properties. That is how AccentButton and IconButton change their look through
        // setters alone, reusing this one template.
        FrameworkElementFactory border = new(typeof(Border));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        FrameworkElementFactory content = new(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        // Vertical centring is fixed in the template; HorizontalContentAlignment is the only
        // content alignment a style can change.
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(content);

        // Targeting ButtonBase lets the template bind to IsPressed and the Control properties;
        // every style that uses it targets Button.
        ControlTemplate t = new(typeof(ButtonBase)) { VisualTree = border };
        // When several triggers set Opacity, the last one added wins. Disabled (0.45) therefore
        // beats pressed (0.7), which beats hover (0.85), while the cursor is over a pressed or
        // disabled button.
        t.Triggers.Add(OpacityWhen(UIElement.IsMouseOverProperty, true, 0.85));
        t.Triggers.Add(OpacityWhen(ButtonBase.IsPressedProperty, true, 0.7));
        t.Triggers.Add(OpacityWhen(UIElement.IsEnabledProperty, false, 0.45));
        return t;
    }

    /// <summary>
    /// Builds a trigger that sets the templated control's opacity while property p equals value.
    /// </summary>
    private static Trigger OpacityWhen(DependencyProperty p, bool value, double opacity) =>
        new() { Property = p, Value = value, Setters = { new Setter(UIElement.OpacityProperty, opacity) } };

    /// <summary>
    /// A pill-shaped track with a round knob that moves right when checked. The day/night variant
    /// paints a sky and puts a sun or a moon on the knob.
    /// </summary>
    private static ControlTemplate SwitchTemplate(double width, double height, bool dayNight)
    {
        // A corner radius of half the height turns the border into a pill. The name "track" is
        // what the Checked trigger's setters target.
        FrameworkElementFactory track = new(typeof(Border), "track");
        track.SetValue(FrameworkElement.WidthProperty, width);
        track.SetValue(FrameworkElement.HeightProperty, height);
        track.SetValue(Border.CornerRadiusProperty, new CornerRadius(height / 2));
        // The day/night track gets a frozen fixed colour that a theme switch leaves alone. The
        // plain switch uses a resource reference to SwitchOff, so its off colour follows the
        // theme.
        if (dayNight) track.SetValue(Border.BackgroundProperty, Fixed("#8EC5FF"));
        else track.SetResourceReference(Border.BackgroundProperty, "SwitchOff");

        // The knob's corner radius is half its side, which makes it a circle.
        FrameworkElementFactory knob = new(typeof(Border), "knob");
        knob.SetValue(FrameworkElement.WidthProperty, height - 6);
        knob.SetValue(FrameworkElement.HeightProperty, height - 6);
        knob.SetValue(Border.CornerRadiusProperty, new CornerRadius((height - 6) / 2));
        knob.SetValue(Border.BackgroundProperty, Brushes.White);
        knob.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
        // Left alignment is the unchecked position; the Checked trigger switches it to Right, so
        // the knob jumps with no animation.
        knob.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
        track.AppendChild(knob);
        if (dayNight)
        {
            // Starts as the sun; the Checked trigger swaps the text and colour for the moon
            // through the name "glyph".
            FrameworkElementFactory glyph = new(typeof(TextBlock), "glyph");
            glyph.SetValue(TextBlock.TextProperty, "☀");
            glyph.SetValue(TextBlock.FontSizeProperty, 13.0);
            glyph.SetValue(TextBlock.ForegroundProperty, Fixed("#F5A623"));
            glyph.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            glyph.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            knob.AppendChild(glyph);
        }

        ControlTemplate t = new(typeof(ToggleButton)) { VisualTree = track };
        // Each setter names its template part ("knob", "track", "glyph"), and the name must match
        // the name given to that factory above.
        Trigger on = new() { Property = ToggleButton.IsCheckedProperty, Value = true };
        on.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right, "knob"));
        if (dayNight)
        {
            on.Setters.Add(new Setter(Border.BackgroundProperty, Fixed("#2B3A67"), "track"));
            on.Setters.Add(new Setter(TextBlock.TextProperty, "☾", "glyph"));
            on.Setters.Add(new Setter(TextBlock.ForegroundProperty, Fixed("#3A4A7A"), "glyph"));
        }
        else on.Setters.Add(new Setter(Border.BackgroundProperty, Dyn("Accent"), "track"));
        t.Triggers.Add(on);
        // Added after the checked trigger, so a disabled switch dims whether it is on or off.
        t.Triggers.Add(OpacityWhen(UIElement.IsEnabledProperty, false, 0.45));
        return t;
    }

    /// <summary>
    /// A sidebar entry: the glyph kept in Tag, then the title. Hover tints the row; the selected
    /// row gets a soft accent fill and an accent bar on its left.
    /// </summary>
    private static ControlTemplate SidebarTemplate()
    {
        // A Transparent background, rather than none, makes the whole rounded row hit-testable, so
        // a click on the empty space beside the title still selects the row.
        FrameworkElementFactory bg = new(typeof(Border), "bg");
        bg.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        bg.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        bg.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 1, 8, 1));
        bg.SetValue(Border.PaddingProperty, new Thickness(0, 7, 10, 7));

        FrameworkElementFactory dock = new(typeof(DockPanel));
        // The bar always keeps its 3-unit width and 9-unit right margin and is only transparent
        // when unselected, so the glyph and title do not shift sideways when a row becomes
        // selected.
        FrameworkElementFactory bar = new(typeof(Border), "bar");
        bar.SetValue(DockPanel.DockProperty, Dock.Left);
        bar.SetValue(FrameworkElement.WidthProperty, 3.0);
        bar.SetValue(Border.CornerRadiusProperty, new CornerRadius(1.5));
        bar.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        bar.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 9, 0));
        FrameworkElementFactory glyph = new(typeof(TextBlock));
        glyph.SetValue(DockPanel.DockProperty, Dock.Left);
        glyph.SetValue(FrameworkElement.WidthProperty, 24.0);
        // The glyph text is bound to the RadioButton's Tag, so each row sets its icon through Tag
        // while its Content holds the title.
        glyph.SetBinding(TextBlock.TextProperty, new Binding("Tag") { RelativeSource = RelativeSource.TemplatedParent });
        FrameworkElementFactory content = new(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // In a DockPanel the last child fills what is left, so the order bar, glyph, content puts
        // the title in the remaining width.
        dock.AppendChild(bar);
        dock.AppendChild(glyph);
        dock.AppendChild(content);
        bg.AppendChild(dock);

        ControlTemplate t = new(typeof(RadioButton)) { VisualTree = bg };
        t.Triggers.Add(new Trigger
        {
            Property = UIElement.IsMouseOverProperty, Value = true,
            Setters = { new Setter(Border.BackgroundProperty, Dyn("HoverBg"), "bg") }
        });
        // Added after the hover trigger, so on the selected row the AccentDim fill wins over
        // HoverBg while the pointer is over it.
        t.Triggers.Add(new Trigger
        {
            Property = ToggleButton.IsCheckedProperty, Value = true,
            Setters =
            {
                new Setter(Border.BackgroundProperty, Dyn("AccentDim"), "bg"),
                new Setter(Border.BackgroundProperty, Dyn("Accent"), "bar"),
            }
        });
        return t;
    }

    /// <summary>
    /// ColorConverter parses the hex string and throws on one it cannot read; freezing lets the
    /// brush be shared across template instances.
    /// </summary>
    private static SolidColorBrush Fixed(string hex)
    {
        SolidColorBrush b = new((Color)ColorConverter.ConvertFromString(hex));
        b.Freeze();
        return b;
    }
}
