namespace FISCA
{
    /// <summary>
    /// When a module's entry point runs: first and asynchronously, in the main synchronized pass,
    /// or last and asynchronously.
    /// </summary>
    public enum StartupPriority
    {
        FirstAsynchronized,
        MiddleSynchronized,
        LastAsynchronized
    }
}
