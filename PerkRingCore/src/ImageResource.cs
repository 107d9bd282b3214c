/*
 * Decodes an image file with CSharpImageLibrary and stores it as a System.Drawing image.
 */
using CSharpImageLibrary;
using System.Runtime.InteropServices;

using Bitmap = System.Drawing.Bitmap;
using Image = System.Drawing.Image;

namespace PerkRingCore
{
    internal class ImageResource : IResource
    {
        public ImageResource(ResourceKey key, Stream stream)
        {
            Key = key;

            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            var engineImage = new ImageEngineImage(buffer);
            // Only the first mip map, the full-size level, is used. Its pixel bytes are wrapped in
            // a Bitmap with a stride of width * 4.
            var rgba32buffer = engineImage.MipMaps[0].Pixels;

            var width = engineImage.Width;
            var height = engineImage.Height;

            var rgba32handle = GCHandle.Alloc(rgba32buffer, GCHandleType.Pinned);
            using var rgba32bitmap = new Bitmap(width, height, width * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, rgba32handle.AddrOfPinnedObject());

            // convert it to png

            // Left open: a Bitmap read from a stream needs it for the Bitmap's lifetime.
            MemoryStream msStaging = new MemoryStream();

            // Saving to PNG and reading it back gives an Image with its own pixel data. Free must
            // stay after this copy, because the wrapping Bitmap reads straight from the pinned
            // buffer.
            rgba32bitmap.Save(msStaging, System.Drawing.Imaging.ImageFormat.Png);
            msStaging.Seek(0, SeekOrigin.Begin);

            Image = new Bitmap(msStaging);

            rgba32handle.Free();
        }

        public ResourceKey Key { get; }
        object IResource.Value => Image;

        public Image Image { get; }
    }
}
