using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    /// <summary>
    /// RootHardwareID is 0, so it applies when the attribute is absent and when no device entry
    /// matches.
    /// </summary>
    public enum GroupBy
    {
        RootHardwareID,
        RootLocation
    }
}
