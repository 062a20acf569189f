/*
 * Copies an existing image into an img folder under the application's base directory with a new
 * GUID name and returns that path. A path already inside that folder comes back unchanged.
 */
using System;
using System.IO;

namespace JallaRel.Services
{
    public static class ImageManager
    {
        public static string SaveImageLocal(string sourceFilePath)
        {
            // Returns an empty string for a blank or missing source.
            if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
                return string.Empty;

            string imgDir = Path.Combine(AppContext.BaseDirectory, "img");

            // Prefix match ignoring case, so images already copied are not copied again.
            if (sourceFilePath.StartsWith(imgDir, StringComparison.OrdinalIgnoreCase))
            {
                return sourceFilePath;
            }

            if (!Directory.Exists(imgDir))
                Directory.CreateDirectory(imgDir);

            string extension = Path.GetExtension(sourceFilePath);
            string newFileName = Guid.NewGuid().ToString() + extension;
            string destinationPath = Path.Combine(imgDir, newFileName);

            File.Copy(sourceFilePath, destinationPath, true);

            return destinationPath;
        }
    }
}
