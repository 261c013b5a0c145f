// Stand-in for the BepInEx mod loader (written for this project's host, not the real loader):
// the folders of a game install.
using System.IO;

namespace BepInEx
{
    /// <summary>Where the game and the loader's folders are.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        public static string PluginPath { get; private set; }

        static Paths() { SetFolders(Directory.GetCurrentDirectory()); }

        /// <summary>
        /// The stand-in's driver: points every path into <paramref name="gameFolder"/>, creates the
        /// config folder and starts a fresh LogOutput.log.
        /// </summary>
        public static void SetGameRoot(string gameFolder)
        {
            SetFolders(Path.GetFullPath(gameFolder));
            Directory.CreateDirectory(ConfigPath);
            File.WriteAllText(Path.Combine(BepInExRootPath, "LogOutput.log"), "");
        }

        private static void SetFolders(string root)
        {
            BepInExRootPath = Path.Combine(root, "BepInEx");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
        }
    }
}
