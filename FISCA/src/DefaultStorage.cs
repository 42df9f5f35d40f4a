/*
 * Saves each performance XElement to its own file in the log folder under RTContext.BaseDirectory,
 * creating the folder when it is missing.
 */
using System.IO;
using System.Xml.Linq;
using System;

namespace FISCA
{
    internal class DefaultStorage : IPerformanceStorage
    {
        public static string LogPath = Path.Combine(RTContext.BaseDirectory, "log");
        public static string FilePrefix = "performance";

        public void Save(XElement data)
        {
            // The name joins FilePrefix, the local time as yyyyMMdd-HHmmss, and the first 8 hex
            // digits of a new GUID in upper case, so two saves in the same second normally get
            // different files.
            string filePath = Path.Combine(LogPath, string.Format("{0}-{1}-{2}.xml", FilePrefix, DateTime.Now.ToString("yyyyMMdd-HHmmss"), Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper()));

            if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);
            data.Save(filePath);
        }
    }
}
