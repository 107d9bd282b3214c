/*
 * Holds application-wide settings and helpers: the build file extension and dialog filter, a title
 * carrying the assembly version, and paths resolved against the current working directory. The
 * game folder is taken as the parent directory and counts as valid only when it holds
 * data/data.pak. The default build folder is created on demand before file dialogs open.
 */
using System.IO;
using System.Reflection;
using System.Windows;

namespace PerkRingUI
{
    public partial class App : Application
    {
        private const string GamePath = @"..";

        public const string BuildFileExtension = ".xml";

        public const string FileFilter = "Файлы данных о прокачке (*.xml)|*.xml|Все файлы|*.*";

        public static readonly string Name = $"Perk Ring v{Assembly.GetExecutingAssembly().GetName().Version}";
        /// <summary>
        /// Resolved once, when the type initializes, against the working directory at that moment;
        /// as a writable static, reassigning it changes where later dialogs start.
        /// </summary>
        public static string DefaultBuildDirectory = System.IO.Path.GetFullPath("Builds");

        public static App CurrentApp => (App)Current;

        /// <summary>
        /// One cache per App instance, reached through CurrentApp.
        /// </summary>
        internal ImageSourceCache ImageCache { get; } = new();

        public static string GetPath()
        {
            return System.IO.Path.GetFullPath(GamePath);
        }

        public static bool IsDirectoryValid(string path)
        {
            return File.Exists(System.IO.Path.Combine(path, @"data/data.pak"));
        }

        public static void CreateDefaultDirectories()
        {
            if (!Directory.Exists(DefaultBuildDirectory))
                Directory.CreateDirectory(DefaultBuildDirectory);
        }
    }
}
