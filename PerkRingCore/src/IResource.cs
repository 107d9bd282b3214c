/*
 * Common shape of loaded resources, with a factory that picks the concrete type from the file
 * extension.
 */
using System.IO;

namespace PerkRingCore
{
    // ресурсы могут быть xml, текстовыми файлами, изображениями

    internal interface IResource
    {
        ResourceKey Key { get; }
        object Value { get; }

        static IResource Create(ResourceKey key, Stream stream)
        {
            // ResourceKey has already lowercased FilePath, so "A.XDB" matches ".xdb". Any other
            // extension throws ArgumentException.
            return Path.GetExtension(key.FilePath) switch
            {
                ".xdb" => new XDBResource(key, stream),
                ".xml" => new XDBResource(key, stream),
                ".dds" => new ImageResource(key, stream),
                ".txt" => new TextResource(key, stream),
                _ => throw new ArgumentException($"Невозможно автоматически определить тип ресурса '{key}'"),
            };
        }
    }
}
