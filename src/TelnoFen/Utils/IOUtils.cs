using System.IO;

namespace TelnoFen.Utils
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class IOUtils
    {
        /// <summary>
        /// Deletes the directory with everything inside it; a missing directory is left as it is.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
