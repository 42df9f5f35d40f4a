/*
 * Lists the .dll and .exe files of one module folder, descending into subfolders only when
 * RecursiveProbe.flag existed when the prober was built.
 */
using System.Collections.Generic;
using System.IO;

namespace FISCA
{
    public class ModuleAssemblyProber
    {
        public ModuleAssemblyProber(string modulePath)
        {
            this.Path = modulePath;
            this.IsRecursiveProbe = File.Exists(System.IO.Path.Combine(this.Path, "RecursiveProbe.flag"));
        }

        public string Path { get; private set; }

        public bool IsRecursiveProbe { get; private set; }

        public IEnumerable<string> GetFiles()
        {
            // A missing folder is logged and gives an empty list rather than an exception.
            if (!Directory.Exists(this.Path))
            {
                RTOut.WriteLine("模組目錄「" + this.Path + "」不存在。");
                return new List<string>().AsReadOnly();
            }

            List<string> files = new List<string>();
            // All .dll files come before all .exe files in the result.
            foreach (string file_type in new string[] { "*.dll", "*.exe" })
            {
                if (this.IsRecursiveProbe)
                    files.AddRange(Directory.EnumerateFiles(this.Path, file_type, SearchOption.AllDirectories));
                else
                    files.AddRange(Directory.EnumerateFiles(this.Path, file_type, SearchOption.TopDirectoryOnly));
            }

            return files;
        }
    }
}
