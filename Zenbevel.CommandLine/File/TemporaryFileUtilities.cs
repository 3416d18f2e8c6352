/*
 * Manages temporary files: CreateFileName builds a random file path in the system temp folder, and
 * TryDelete removes a file while swallowing any error.
 */
using System.IO;

namespace Zenbevel.File
{
    public static class TemporaryFileUtilities
    {
        public static void TryDelete(string file)
        {
            if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(file))
            {
                // The file can still be locked or gone after the Exists check, so failures are
                // ignored.
                try
                {
                    System.IO.File.Delete(file);
                }
                catch(System.Exception)
                {
                    // Do nothing.
                }
            }
        }

        public static string CreateFileName(string fileExtension)
        {
            // ChangeExtension replaces the random name's own extension with fileExtension.
            var fileName = "acrocmd_log_" + Path.ChangeExtension(Path.GetRandomFileName(), fileExtension);
            return Path.Combine(Path.GetTempPath(), fileName);
        }
    }
}
