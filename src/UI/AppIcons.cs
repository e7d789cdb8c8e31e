/*
 * The program's icons. The project ships no artwork, so the window icon is a blank
 * (fully transparent) 16×16 placeholder and the tray uses the stock application icon.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Tyrypyry.UI;

public static class AppIcons
{
    /// <summary>Window.Icon of every window: a transparent 16×16 bitmap.</summary>
    public static ImageSource Window { get; } = Blank();

    private static ImageSource Blank()
    {
        BitmapSource bmp = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
        bmp.Freeze();
        return bmp;
    }
}
