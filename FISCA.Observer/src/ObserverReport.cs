/*
 * Appends CSV rows that record an action and a value to a log file for this run, kept in an
 * "Observer" folder next to the application. Each row is tagged with the identity of the first
 * entry point on the call stack that was registered through ModuleIdentiy.Add. The static
 * constructor creates the file and writes its header once, and each Log call reopens the file in
 * append mode, writes one row and closes it.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace FISCA.Observer
{
    public class ObserverReport
    {
        private static string _logFile;
        
        private static TextWriter _LogWriter;

        static ObserverReport()
        {
            if (!Directory.Exists(Path.Combine(Application.StartupPath, "Observer")))
            {
                Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Observer"));
            }
            // Tick count in the name gives each run a distinct file.
            _logFile = Path.Combine(Application.StartupPath, "Observer", "Observer." + DateTime.Now.Ticks + ".csv");
            _LogWriter = new StreamWriter(_logFile , true, Encoding.UTF8);
            _LogWriter.WriteLine("\"Action\",\"Value\",\"ModuleTitle\",\"ModuleUri\",\"ModuleVersion\"");
            _LogWriter.Flush();
            _LogWriter.Close();
        }

        public static void Log(string action, string value)
        {
            try
            {
                _LogWriter = new StreamWriter(_logFile, true, Encoding.UTF8);

                bool moduleFound = false;
                StackTrace st = new StackTrace();
                if (st != null && st.FrameCount > 0 && st.GetFrames() != null)
                {
                    // Frames go from the innermost caller outward, so the nearest registered entry
                    // point wins.
                    foreach (var sf in st.GetFrames())
                    {
                        ModuleIdentiy mi = ModuleIdentiy.Lookup(sf.GetMethod());
                        if (mi != null)
                        {
                            // Quotes are doubled to escape them in CSV; a null field throws here,
                            // the empty catch swallows it, and no row is written.
                            _LogWriter.WriteLine("\"" + action.Replace("\"", "\"\"") + "\",\"" + value.Replace("\"", "\"\"") + "\",\"" + mi.ModuleTitle.Replace("\"","\"\"") + "\",\"" + mi.ModuleUri.Replace("\"", "\"\"") + "\",\"" + mi.ModuleVersion.Replace("\"", "\"\"") + "\"");
                            moduleFound = true;
                            break;
                        }
                    }
                }

                if(!moduleFound )
                {
                    // Module columns stay empty when no frame matches.
                    _LogWriter.WriteLine("\"" + action.Replace("\"", "\"\"") + "\",\"" + value.Replace("\"", "\"\"") + "\",\"\",\"\",\"\"");
                }

                _LogWriter.Flush();
            }
            catch
            {
            }
            finally
            {
                _LogWriter.Close();
            }
        }
    }
}
