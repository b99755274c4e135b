using System.IO;

namespace Wrapper.Tests
{
    internal static class TestFiles
    {
        /// <summary> Copies a folder with all it holds, e.g. the shipped plug-in directory into a test's own. </summary>
        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
