namespace FISCA.DSA
{
    /// <summary>
    /// 表示封裝處理器方法。
    /// </summary>
    /// <param name="sender">事件來源。</param>
    /// <param name="e">事件參數。</param>
    public delegate void EnvelopeProcessEventHandler(object sender, EnvelopeProcessEventArgs e);
}
