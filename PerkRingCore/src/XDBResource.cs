/*
 * Parses an XML file and keeps the first element the key's XPath selects, or the document root
 * when the key has no xpointer. A missing match throws XPathException.
 */
using System.Xml.Linq;
using System.Xml.XPath;

namespace PerkRingCore
{
    internal class XDBResource : IResource
    {
        public XDBResource(ResourceKey key, Stream stream)
        {
            Key = key;

            var doc = XDocument.Load(stream);

            Element =
                key.XPath != ""
                ? doc.XPathSelectElement(key.XPath) ?? throw new XPathException($"Файл '{key.FilePath}' не содержит элемент '{key.XPath}'")
                : doc.Root;
        }

        public ResourceKey Key { get; }
        object IResource.Value => Element;

        public XElement Element { get; }
    }
}
