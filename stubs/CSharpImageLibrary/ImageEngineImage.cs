// Stand-in for CSharpImageLibrary.ImageEngineImage (no registry serves that package here): only
// the members ImageResource calls. The DDS decoding is handed on to the Pfim package.
namespace CSharpImageLibrary
{
    public class ImageEngineImage
    {
        public ImageEngineImage(byte[] imageData)
        {
            using var image = Pfim.Pfim.FromStream(new MemoryStream(imageData));
            Width = image.Width;
            Height = image.Height;
            MipMaps = new List<MipMap> { new MipMap(ToBgra32(image)) };
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Only the top level, full resolution, is decoded.
        /// </summary>
        public List<MipMap> MipMaps { get; }

        /// <summary>
        /// Packs the decoded rows, 32 bits per pixel in B, G, R, A order; 24-bit images get an
        /// opaque alpha.
        /// </summary>
        private static byte[] ToBgra32(Pfim.IImage image)
        {
            var bytesPerPixel = image.Format switch
            {
                Pfim.ImageFormat.Rgba32 => 4,
                Pfim.ImageFormat.Rgb24 => 3,
                _ => throw new NotSupportedException($"Unsupported DDS pixel format {image.Format}")
            };
            var pixels = new byte[image.Width * image.Height * 4];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    var from = y * image.Stride + x * bytesPerPixel;
                    var to = (y * image.Width + x) * 4;
                    Array.Copy(image.Data, from, pixels, to, 3);
                    pixels[to + 3] = bytesPerPixel == 4 ? image.Data[from + 3] : (byte)255;
                }
            return pixels;
        }
    }

    public class MipMap
    {
        public MipMap(byte[] pixels) => Pixels = pixels;

        public byte[] Pixels { get; }
    }
}
