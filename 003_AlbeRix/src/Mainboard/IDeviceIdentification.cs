namespace AlbeRix.Mainboard
{
    /// <summary>
    /// Both values may be null when WMI reports nothing.
    /// </summary>
    internal interface IDeviceIdentification
    {
        string Mainboard { get; }
        string Device { get; }
    }
}
