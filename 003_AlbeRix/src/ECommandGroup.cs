namespace AlbeRix
{
    /// <summary>
    /// Implicit values are 0, 1 and 2; reordering the members changes them.
    /// </summary>
    internal enum ECommandGroup
    {
        Standalone,
        Filter,
        Configuration
    }
}
