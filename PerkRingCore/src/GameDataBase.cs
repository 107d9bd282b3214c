/*
 * Reads game resources out of zip packs found under fixed subdirectories of the game directory.
 * The constructor opens every matching pack once. RetrieveResource turns a path into a
 * ResourceKey, takes the newest copy of that file across the packs, extracts it to memory and lets
 * IResource.Create pick the resource type, then caches the result by key. GetTextResource and
 * GetImageResource return a fallback value instead of throwing.
 */
using Ionic.Zip;
using Singulink.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PerkRingCore
{
    public class GameDataBase
    {
        public string GameDirectoryPath { get; }

        public GameDataBase(string gameDirectoryPath)
        {
            GameDirectoryPath = gameDirectoryPath;

            // For each listed subdirectory that exists, collects the files whose extension matches
            // case-insensitively (data/Foo.PAK matches "pak"). It flattens them in the order of
            // DataDirectories and opens each one as a ZipFile.
            DataPacks = DataDirectories
                .Where(x => Directory.Exists(Path.Combine(gameDirectoryPath, x.DirectoryName)))
                .Select(x => Directory
                                .GetFiles(Path.Combine(gameDirectoryPath, x.DirectoryName))
                                .Where(filePath => Path.GetExtension(filePath).ToLower() == "." + x.FileExtension.ToLower())
                            )
                .Aggregate(new List<string>(), (list, elements) =>
                {
                    list.AddRange(elements);
                    return list;
                })
                .Select(x => ZipFile.Read(x)).ToList();
        }

        private static readonly DataDirectory[] DataDirectories = new DataDirectory[]
        {
                new DataDirectory("data", "pak"),
                new DataDirectory("Maps", "h5m"),
                new DataDirectory("UserCampaigns", "h5c"),
                new DataDirectory("UserMODs", "h5u"),
                new DataDirectory("DuelPresets", "h5p")
        };
        private record DataDirectory(string DirectoryName, string FileExtension);

        private readonly List<ZipFile> DataPacks;
        /// <summary>
        /// Values are held weakly, so a resource nobody else references can be collected and is
        /// then extracted again on the next request.
        /// </summary>
        private readonly WeakValueDictionary<ResourceKey, IResource> Cache = new();

        internal IResource RetrieveResource(string resourcePath, IResource relativeTo = null)
        {
            var key = new ResourceKey(resourcePath, relativeTo);

            if(Cache.TryGetValue(key, out var value))
                return value;

            // When several packs hold the same path, the entry with the latest LastModified wins.
            // MaxBy yields null when no pack has the path, which leads to the exception below.
            var requiredEntry = DataPacks
                .Where(x => x.ContainsEntry(key.FilePath))
                .Select(x => x[key.FilePath])
                .MaxBy(x => x.LastModified);

            if(requiredEntry == null)
                throw new FileNotFoundException($"Файл ресурса '{key}' не найден.");

            // Extract leaves the stream at its end, so it is rewound before the resource
            // constructors read it.
            var dataStream = new MemoryStream();

            requiredEntry.Extract(dataStream);
            dataStream.Seek(0, SeekOrigin.Begin);

            var resource = IResource.Create(key, dataStream);
            Cache[key] = resource;

            return resource;
        }

        internal T RetrieveResource<T>(string resourcePath, IResource relativeTo = null) where T : IResource
        {
            return (T)RetrieveResource(resourcePath, relativeTo);
        }


        internal string GetTextResource(string resourcePath, IResource relativeTo = null)
        {
            try
            {
                return RetrieveResource<TextResource>(resourcePath, relativeTo).Text;
            }
            catch (Exception)
            {
                return "<invalid text ref>";
            }
        }

        internal Image GetImageResource(string resourcePath, IResource relativeTo = null)
        {
            try
            {
                var xdbRes = RetrieveResource<XDBResource>(resourcePath, relativeTo);
                // The image XDB names the actual picture in the href of DestName, and that path is
                // resolved relative to the XDB. A missing or empty href, or any failure, yields
                // null.
                var imagePath = xdbRes.Element.Element("DestName")?.Attribute("href")?.Value;

                return imagePath != null && imagePath != ""
                    ? RetrieveResource<ImageResource>(imagePath, xdbRes).Image
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
