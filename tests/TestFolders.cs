using System.IO;

namespace GTAIVModRemover.Tests
{
    static class TestFolders
    {
        /// <summary>
        /// Makes a game folder, Game, in a new temporary folder; each entry is a path relative to
        /// it, written with backslashes as on Windows, and one that ends in a backslash is a
        /// folder. Returns the game folder.
        /// </summary>
        public static string Make(params string[] entries)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Game");
            Add(dir, entries);
            return dir;
        }

        public static void Add(string dir, params string[] entries)
        {
            Directory.CreateDirectory(dir);
            foreach (string e in entries)
            {
                string full = Path.Combine(dir, e);
                if (e.EndsWith("\\")) { Directory.CreateDirectory(full); continue; }
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, "x");
            }
        }
    }
}
