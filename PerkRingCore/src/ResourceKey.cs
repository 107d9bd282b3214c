/*
 * Parses a resource path into a normalized, lowercased file path and an optional xpointer, and
 * compares keys by both parts.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PerkRingCore
{
    // ключами являются пути вида FilePath#xpointer(XPath)
    // путь, не начинающийся с '/', вычисляется относительно каталога файла ресурса relativeTo

    internal class ResourceKey
    {
        public string FilePath { get; }
        public string XPointer { get; }
        internal string XPath { get; }


        public ResourceKey(string path, IResource relativeTo = null)
        {
            path = path.Replace("\\", "/");
            path = Regex.Replace(path, @"//+", "/");

            // For "Text/Skills/a.xdb#xpointer(/Skill)" this yields FilePath "text/skills/a.xdb"
            // once lowered, XPointer "#xpointer(/Skill)" and XPath "/Skill". A # part of any other
            // form throws.
            var match = Regex.Match(path, @"^(?'path'.*?)(?'xptr'#.+)?$", RegexOptions.IgnoreCase);

            if(!match.Success)
                throw new ArgumentException("Путь к ресурсу имеет неверный формат: '" + path + "'");

            FilePath  = match.Groups["path"].Value;
            XPointer  = match.Groups["xptr"].Value;

            var xpointerMatch = Regex.Match(XPointer, @"^#xpointer\((?'xpath'.+)\)$", RegexOptions.IgnoreCase);

            if(XPointer != "" && !xpointerMatch.Success)
                throw new ArgumentException("Путь к ресурсу имеет неверный формат: '" + path + "'");

            XPath = xpointerMatch.Groups["xpath"].Value;

            if(relativeTo != null)
            {
                // The check uses the normalized path, so a leading '/' keeps the path absolute.
                // For example, "b.txt" relative to /text/a.xdb becomes /text/b.txt.
                if(path[0] != '/')
                    FilePath = Path.Combine(Path.GetDirectoryName(relativeTo.Key.FilePath) ?? "", FilePath).Replace("\\", "/");
            }

            // Only FilePath is lowercased. XPointer keeps its case and still counts in Equals and
            // GetHashCode.
            FilePath = FilePath.ToLower();
        }

        public override bool Equals(object obj) => obj is ResourceKey other && FilePath == other.FilePath && XPointer == other.XPointer;

        public override int GetHashCode() => (FilePath + XPointer).GetHashCode();

        public override string ToString() => FilePath + XPointer;
    }

    public enum ResourceType
    {
        Unknown,
        XDB,
        DDSImage,
        Text
    }
}
