/*
 * Main either relaunches itself from a temporary copy, when /shadow is given, or loads the script
 * XML and passes its root to Execute. Execute hands each command to Run, which picks a helper by
 * element name. Commands run strictly in document order, so a WaitRelease placed before a Replace
 * holds the copy back until the file is released. The exit code is 2 for a missing argument, 1
 * when any command threw and 0 otherwise; a shadow launch returns 0 as soon as the copy has
 * started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace FISCA.Script
{
    /// <summary>
    /// 執行更新腳本：script.exe "腳本檔" ["/shadow"]。
    /// 依檔案順序執行 PaddingScript 寫下的指令(WaitRelease、Add、Replace、Delete、OutputTextFile、
    /// StartProcess、DeleteEmpty)。/shadow 時先把自己複製到安裝資料夾以外的暫存資料夾再從那裡執行，
    /// 讓更新可以取代 script.exe 本身。
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("用法：script.exe <腳本檔> [/shadow]");
                return 2;
            }

            // The shadow copy receives this absolute path, so what it names does not depend on
            // where the copy runs from.
            string scriptFile = Path.GetFullPath(args[0]);

            // The switch is matched case-insensitively anywhere after the script argument. The
            // copy is started without it, so the copy executes the script instead of relaunching
            // again.
            if (args.Skip(1).Any(x => x.Equals("/shadow", StringComparison.OrdinalIgnoreCase)))
            {
                RunShadow(scriptFile);
                // The copy's outcome is not awaited, so this exit code says nothing about the
                // script's result.
                return 0;
            }

            // A missing or malformed script file makes XElement.Load throw, and that is not caught
            // here.
            return Execute(XElement.Load(scriptFile));
        }

        /// <summary>
        /// 複製 script.exe 到暫存資料夾，從複本執行同一份腳本(不等待)。
        /// </summary>
        private static void RunShadow(string scriptFile)
        {
            string self = typeof(Program).Assembly.Location;

            // Copies left by earlier updates go first; one still running cannot be deleted on Windows.
            foreach (string old in Directory.GetDirectories(Path.GetTempPath(), "fisca_script_*"))
            {
                try { Directory.Delete(old, true); }
                catch (Exception) { }
            }

            // Each run gets a fresh folder. The "N" format gives 32 hex digits with no dashes, and
            // the name matches the fisca_script_* pattern that the next run deletes.
            string folder = Path.Combine(Path.GetTempPath(), "fisca_script_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string copy = Path.Combine(folder, Path.GetFileName(self));
            File.Copy(self, copy);

            Process.Start(new ProcessStartInfo(copy, string.Format("\"{0}\"", scriptFile)) { UseShellExecute = false });
        }

        /// <summary>
        /// 依序執行每個指令。單一指令失敗時寫出錯誤並繼續下一個；有失敗時傳回 1。
        /// </summary>
        public static int Execute(XElement commands)
        {
            int failures = 0;

            // Only direct children of the root are commands; any nested content is read by the
            // command that owns it.
            foreach (XElement cmd in commands.Elements())
            {
                try
                {
                    Run(cmd);
                }
                catch (Exception ex)
                {
                    // The count only decides the exit code. For example, three commands with one
                    // throwing still run all three and return 1.
                    failures++;
                    Console.Error.WriteLine("{0} 失敗：{1}", cmd.Name.LocalName, ex.Message);
                }
            }

            return failures == 0 ? 0 : 1;
        }

        private static void Run(XElement cmd)
        {
            // Dispatch uses the local name, so any XML namespace on a command is ignored.
            switch (cmd.Name.LocalName)
            {
                case "WaitRelease":
                    WaitRelease(cmd.Value);
                    break;
                case "Add":
                // Add and Replace both go through Copy, which deletes an existing target first, so
                // an Add onto an existing file behaves as a Replace.
                case "Replace":
                    Copy((string)cmd.Attribute("Source"), (string)cmd.Attribute("Target"));
                    break;
                case "Delete":
                    Delete((string)cmd.Attribute("Target"));
                    break;
                case "OutputTextFile":
                    string target = (string)cmd.Attribute("Target");
                    EnsureFolder(target);
                    // The element's text content becomes the file, and an existing file is
                    // overwritten.
                    File.WriteAllText(target, cmd.Value);
                    break;
                case "StartProcess":
                    // The command counts as done once the process has started; its exit is not
                    // waited for.
                    Process.Start(new ProcessStartInfo(cmd.Value) { UseShellExecute = false });
                    break;
                case "DeleteEmpty":
                    DeleteEmpty((string)cmd.Attribute("BasePath"));
                    break;
                default:
                    // Unknown commands throw, so Execute counts them as failures and moves on.
                    throw new NotSupportedException("不認得的指令。");
            }
        }

        private static void WaitRelease(string file)
        {
            // Polls every 500 ms with no time limit. A file that does not exist counts as released
            // at once.
            while (IsInUse(file))
                Thread.Sleep(500);
        }

        /// <summary>
        /// 檔案是否仍被使用：無法獨占開啟(Windows)，或仍出現在某個行程的記憶體對應中
        /// (Mono 以對應方式載入組件，不留檔案鎖定)。
        /// </summary>
        private static bool IsInUse(string file)
        {
            if (!File.Exists(file))
                return false;

            try
            {
                // An exclusive read-write open fails with IOException while another handle is
                // open. Other exception types, such as a permission denial, are not caught and
                // fail the command.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
            catch (IOException)
            {
                return true;
            }

            // Without /proc, the exclusive-open test is the only check.
            if (!Directory.Exists("/proc"))
                return false;

            string full = Path.GetFullPath(file);
            string self = Process.GetCurrentProcess().Id.ToString();
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                string pid = Path.GetFileName(proc);
                // Only numeric entries under /proc are processes, and the current process is
                // skipped.
                if (pid == self || !pid.All(char.IsDigit))
                    continue;
                try
                {
                    // Each maps line ends with the mapped path after whitespace. For example, "...
                    // /opt/app/Foo.dll" matches the full path "/opt/app/Foo.dll".
                    if (File.ReadLines(Path.Combine(proc, "maps")).Any(line => line.EndsWith(" " + full)))
                        return true;
                }
                catch (Exception)
                {
                    // 行程已結束或無權讀取。
                }
            }
            return false;
        }

        /// <summary>
        /// 以 source 取代 target。先刪除舊檔，讓仍對應著舊檔的行程不受影響。
        /// </summary>
        private static void Copy(string source, string target)
        {
            EnsureFolder(target);
            if (File.Exists(target))
                File.Delete(target);
            // The copy does not overwrite, so it relies on the delete above. A missing source
            // throws and fails the command.
            File.Copy(source, target);
        }

        private static void Delete(string target)
        {
            // A directory target is removed with all its contents. A target that does not exist is
            // silently ignored.
            if (Directory.Exists(target))
                Directory.Delete(target, true);
            else if (File.Exists(target))
                File.Delete(target);
        }

        /// <summary>
        /// 由深至淺刪除 basePath 之下的空資料夾(basePath 本身保留)。
        /// </summary>
        private static void DeleteEmpty(string basePath)
        {
            if (!Directory.Exists(basePath))
                return;

            foreach (string dir in Directory.GetDirectories(basePath))
            {
                // Children are cleared first, so a folder that becomes empty only after its
                // subfolders are removed is deleted too. For example, with empty a/b, b goes
                // first, then a.
                DeleteEmpty(dir);
                if (!Directory.EnumerateFileSystemEntries(dir).Any())
                    Directory.Delete(dir);
            }
        }

        private static void EnsureFolder(string file)
        {
            // GetFullPath gives a bare file name a folder (the current directory); otherwise
            // GetDirectoryName would return an empty string.
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }
    }
}
