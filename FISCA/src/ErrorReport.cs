/*
 * Turns an exception chain into nested XML. ToXml builds one Exception element per level and
 * recurses into each inner exception, and Generate returns the outer element's text.
 */
using System;
using System.Xml.Linq;

namespace FISCA
{
    /// <summary>
    /// Writes an exception and its inner exceptions as one XML document.
    /// </summary>
    public static class ErrorReport
    {
        public static string Generate(Exception ex)
        {
            return ToXml(ex).ToString();
        }

        private static XElement ToXml(Exception ex)
        {
            XElement report = new XElement("Exception",
                new XAttribute("Type", ex.GetType().FullName),
                new XElement("Message", ex.Message),
                new XElement("Source", ex.Source),
                new XElement("StackTrace", ex.StackTrace));
            // The recursion ends at the first exception with no inner one, so a chain of three
            // exceptions gives three nested Exception elements.
            if (ex.InnerException != null)
                report.Add(new XElement("InnerException", ToXml(ex.InnerException)));
            return report;
        }
    }
}
