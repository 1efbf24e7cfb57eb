namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// The kind of a profile result: performance counters (.csv) or an API trace (.atp).
    /// ptUnknown means the file is not a profile result.
    /// </summary>
    public enum ProfileType
    {
        ptUnknown,
        ptPerformance,
        ptAPITrace
    }
}
