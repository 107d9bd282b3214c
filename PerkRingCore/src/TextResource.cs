/*
 * Loads a text file as UTF-16 little-endian and removes every tag written in angle brackets, so
 * "<color=red>Fire" becomes "Fire".
 */
using System.Text;
using System.Text.RegularExpressions;

namespace PerkRingCore
{
    internal class TextResource : IResource
    {
        public TextResource(ResourceKey key, Stream stream)
        {
            Key = key;

            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            Text = Encoding.Unicode.GetString(buffer);
            Text = Regex.Replace(Text, @"\<[^<>]*\>", "");
        }

        public ResourceKey Key { get; }
        object IResource.Value => Text;

        public string Text { get; }
    }
}
