namespace FISCA.Deployment
{
    /// <summary>
    /// 表示版本識別選項。
    /// </summary>
    public enum VersionOption
    {
        /// <summary>
        /// 表示開發人員快照版本。
        /// </summary>
        Alpha = 0,

        /// <summary>
        /// 表示提供給使用者使用的測试版。
        /// </summary>
        Beta = 1,

        /// <summary>
        /// 表示已發行到正式使用的穩定版。
        /// </summary>
        Stable = 2,
    }
}
