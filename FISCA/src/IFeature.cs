namespace FISCA
{
    /// <summary>
    /// A feature registered under a code and invoked through Features.
    /// </summary>
    public interface IFeature
    {
        string Code { get; }

        ContinueDirection Invoke(ArgDictionary args);

        /// <summary>
        /// True when the feature may be a step of a wizard (Features.Invoke with several codes).
        /// </summary>
        bool IsSupportWizardBehavior { get; }
    }

    /// <summary>
    /// Where a wizard goes after a feature returns.
    /// </summary>
    public enum ContinueDirection
    {
        Next,
        Backup,
        Skip,
        Cancel
    }
}
