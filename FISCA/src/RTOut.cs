/*
 * Writes plain, formatted, XML and SQL text and error reports to Console, which ReceiveConsoleOut
 * redirects to RTContext.RTOutWriter before it opens the console window. Every public write first
 * calls OutputSpliter, which prints a banner with up to three frames of the caller's stack while
 * OutputCallerStackFrame is set. Write and WriteLine behave the same way, and both end the line.
 * XML, SQL and error output are framed by start and end marker lines.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Runtime.CompilerServices;
using FISCA.Internal;

namespace FISCA
{
    /// <summary>
    /// 輸出訊息到 Console 與 Logging 服務。
    /// </summary>
    public static class RTOut
    {
        /// <summary>
        /// Output written before this call is not redirected to the writer.
        /// </summary>
        internal static void ReceiveConsoleOut()
        {
            Console.SetOut(RTContext.RTOutWriter);
            SystemForm.PopupConsole();
        }

        /// <summary>
        /// 輸出文字。
        /// </summary>
        /// <param name="value">輸出的文字。</param>
        public static void Write(string value)
        {
            OutputSpliter(1);
            Console.WriteLine(value);
        }

        /// <summary>
        /// 輸出包含格式的文字。
        /// </summary>
        /// <param name="format">含格式參數的文字。</param>
        /// <param name="values">物件陣列。</param>
        public static void Write(string format, params object[] values)
        {
            OutputSpliter(1);
            Console.WriteLine(string.Format(format, values));
        }

        /// <summary>
        /// 輸出文字。
        /// </summary>
        /// <param name="value">輸出的文字。</param>
        public static void WriteLine(string value)
        {
            OutputSpliter(1);
            Console.WriteLine(value);
        }

        /// <summary>
        /// 輸出包含格式的文字。
        /// </summary>
        /// <param name="format">含格式參數的文字。</param>
        /// <param name="values">物件陣列。</param>
        public static void WriteLine(string format, params object[] values)
        {
            OutputSpliter(1);
            Console.WriteLine(string.Format(format, values));
        }

        /// <summary>
        /// 輸出 Xml 物件。
        /// </summary>
        /// <param name="xmlValue"></param>
        public static void WriteXml(string xmlValue)
        {
            OutputSpliter(1);
            WriteXmlInternal(xmlValue);
        }

        /// <summary>
        /// Pretty-prints the text with XHelper.Format when it can; on any exception the raw text is
        /// written between the markers instead.
        /// </summary>
        private static void WriteXmlInternal(string xmlValue)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("### Xml Start ###");
            try
            {
                sb.AppendLine(XHelper.Format(xmlValue));
            }
            catch (Exception)
            {
                sb.AppendLine(xmlValue);
            }
            sb.AppendLine("### Xml End ###");
            Console.WriteLine(sb.ToString());
        }
        
        /// <summary>
        /// 輸出 Sql 物件。
        /// </summary>
        /// <param name="sqlValue"></param>
        public static void WriteSql(string sqlValue)
        {
            OutputSpliter(1);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("### Sql Start ###");
            sb.AppendLine(sqlValue);
            sb.AppendLine("### Sql End ###");
            Console.WriteLine(sb.ToString());
        }

        /// <summary>
        /// 輸出例外狀況。
        /// </summary>
        /// <param name="ex">不為 Null 的例外狀況。</param>
        public static void WriteError(Exception ex)
        {
            OutputSpliter(1);
            // A TargetInvocationException is unwrapped one level, so the report describes the
            // exception thrown inside the reflected call.
            if (ex is System.Reflection.TargetInvocationException)
            {
                WriteXmlInternal(ErrorReport.Generate(ex.InnerException));
            }
            else
            {
                WriteXmlInternal(ErrorReport.Generate(ex));
            }
        }

        internal static bool OutputCallerStackFrame { get; set; }

        /// <summary>
        /// skips counts the public RTOut method that called this one; the banner lines are padded
        /// with '=' to 45 characters.
        /// </summary>
        private static void OutputSpliter(int skips)
        {
            if (OutputCallerStackFrame)
            {
                Console.WriteLine("# StackFrame Start =".PadRight(45, '='));

                OutputStack(skips);

                Console.WriteLine("# StackFrame End =".PadRight(45, '='));
            }
        }

        private static void OutputStack(int skips)
        {
            // Skips this method and OutputSpliter (skips + 1 with skips = 1), so frame 0 is the
            // public RTOut method. The loop starts at 1 and stops after 3, printing the caller of
            // RTOut and the two frames above it, with file and line when available.
            StackTrace trace = new StackTrace(skips + 1, true);
            for (int i = 1; i < trace.FrameCount; i++)
            {
                if (i > 3)
                    break;
                Console.Write(trace.GetFrame(i).ToString());
            }
        }
    }
}
