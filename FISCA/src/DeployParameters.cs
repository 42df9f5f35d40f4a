/*
 * Keys compare case-insensitively. Each pair is unescaped after the split, so an escaped '&' or
 * '=' inside a name or value survives.
 */
using System;
using System.Collections.Generic;

namespace FISCA
{
    /// <summary>
    /// The parameters written after "#" in a module's URL, as name=value pairs joined by "&amp;".
    /// </summary>
    public class DeployParameters : Dictionary<string, string>
    {
        public DeployParameters()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public DeployParameters(string url)
            : this()
        {
            int start = url.IndexOf('#');
            foreach (string pair in url.Substring(start + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                // A pair without '=' becomes a key with an empty value. A repeated key, compared
                // case-insensitively, keeps the last value.
                if (eq < 0)
                    this[Uri.UnescapeDataString(pair)] = string.Empty;
                else
                    this[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }
    }
}
