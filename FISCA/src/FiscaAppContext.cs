/*
 * An ApplicationContext subclass whose constructor adds nothing, so it behaves as the base Windows
 * Forms application context.
 */
using System.Windows.Forms;
using FISCA.Authentication;
using FISCA.Presentation;
using FISCA.Permission;

namespace FISCA
{
    #region FiscaAppContext

    /// <summary>
    /// 這個類別是實作系統層級的一些瑣碎切入點
    /// </summary>
    class FiscaAppContext : ApplicationContext
    {
        public FiscaAppContext()
        {

        }
    }
    #endregion
}
