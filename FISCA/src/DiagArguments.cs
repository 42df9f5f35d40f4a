/*
 * Holds the diagnostic arguments as one XML element, whose child elements are looked up by name.
 * GetArgument returns the first child with that name or null, and ContainsArg tests for one. The
 * internal extensions combine both calls to read a value with a fallback.
 */
using System;
using System.Xml.Linq;
using System.IO;
using FISCA.Internal;

namespace FISCA
{
    /// <summary>
    /// 診斷參數。
    /// </summary>
    public class DiagArguments
    {
        internal const string DiagFileName = "diagarguments.xml";

        private XElement Arguments { get; set; }
        
        internal DiagArguments()
        {
            if (RTContext.IsDiagMode)
            {
                // In diagnostics mode the options folder must hold a readable diagarguments.xml,
                // or XElement.Load throws from this constructor; otherwise an empty Diagnostics
                // element makes every lookup miss.
                Arguments = XElement.Load(Path.Combine(RTContext.OptionsPath, DiagFileName));
            }
            else
            {
                Arguments = new XElement("Diagnostics");
            }
        }

        /// <summary>
        /// 取得系統值。
        /// </summary>
        public XElement GetArgument(string key)
        {
            return Arguments.Element(key);
        }
        /// <summary>
        /// 確認系統是否包含此參數鍵值。
        /// </summary>
        public bool ContainsArg(string key)
        {
            return (Arguments.Element(key) != null);
        }
    }

    internal static class DiagArgumentsExtensions
    {
        public static bool GetBoolean(this DiagArguments args, string key, bool defaultValue)
        {
            if (args.ContainsArg(key))
            {
                // Comparison ignores case, so "true" and "TRUE" give true; any other text,
                // including empty, gives false rather than the default.
                return (args.GetArgument(key).Value.ToUpper() == "TRUE");
            }
            else
            {
                return defaultValue;
            }
        }

        public static string GetString(this DiagArguments args, string key, string defaultValue)
        {
            if (args.ContainsArg(key))
            {
                return args.GetArgument(key).Value;
            }
            else
            {
                return defaultValue;
            }
        }
    }
 
}
