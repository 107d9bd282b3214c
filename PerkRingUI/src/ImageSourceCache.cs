using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

using Image = System.Drawing.Image;

namespace PerkRingUI;

/// <summary>
/// Converts the core's icons to WPF image sources, once per icon.
/// </summary>
internal class ImageSourceCache
{
    private readonly Dictionary<Image, BitmapImage> Cache = new();

    public BitmapImage ConvertToBitmapImage(Image image)
    {
        if (image == null)
            return null;
        if (Cache.TryGetValue(image, out var source))
            return source;

        using var stream = new MemoryStream();
        image.Save(stream, ImageFormat.Png);
        stream.Seek(0, SeekOrigin.Begin);

        source = new BitmapImage();
        source.BeginInit();
        // Read at once, so the stream can be disposed.
        source.CacheOption = BitmapCacheOption.OnLoad;
        source.StreamSource = stream;
        source.EndInit();
        source.Freeze();

        return Cache[image] = source;
    }
}
