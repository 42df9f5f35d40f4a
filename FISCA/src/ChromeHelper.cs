/*
 * InitCore only sets a static flag on its first call; later calls return at once, and it does no
 * other work.
 */
using System.Diagnostics.CodeAnalysis;

namespace FISCA
{
    public static class ChromeHelper
    {
        private static bool inited = false;
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "")]
        public static void InitCore()
        {
            if (inited) return;
            inited = true;
        }
    }
}
