/*
 * Method attribute, allowed once per method, deriving from MainMethodAttribute with no added
 * members.
 */
using System;

namespace FISCA
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ApplicationMainAttribute : MainMethodAttribute
    {
        public ApplicationMainAttribute() : base() { }
    }
}
