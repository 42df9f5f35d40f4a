/*
 * Holds a registered IFeature with the facts of its registration, all set by Features: IsVirtual
 * marks a replaceable TryRegister entry, Origin is the handler it replaced, and RegisterInfo is
 * the registering caller's stack text.
 */
using System.ComponentModel;

namespace FISCA
{
  /// <summary>
  /// 功能(流程)執行代理。
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class FeatureHandler
  {
    /// <summary>
    /// 功能(流程)執行代理。
    /// </summary>
    internal IFeature Target { get; set; }

    internal FeatureHandler(IFeature target, bool isVirtual)
    {
      this.Target = target;
      this.IsVirtual = isVirtual;
      this.Origin = null;
      this.RegisterInfo = string.Empty;
    }

    public bool IsVirtual { get; private set; }

    public FeatureHandler Origin { get; set; }

    public string RegisterInfo { get; set; }

  }
}
