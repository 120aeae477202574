/*
 * Turns device location text into comparable objects and also provides small helpers for enum
 * messages, assembly info, coloured console output and address pairs. LocationFactory tries the
 * PCI pattern first, then the USB pattern, and otherwise keeps the raw text as a plain Location.
 * The PCI and USB subtypes parse their numbers once in the constructor and then base equality,
 * hashing, ordering and parameter text on those numbers rather than on the original string.
 */
using BkNetCfgDll.NET;
using System;
using System.Linq;

namespace AlbeRix
{
  public class MessageAttribute : Attribute
  {
    public string Message { get; }

    public MessageAttribute(string Message)
    {
      this.Message = Message;
    }

    public static string GetMessage<T>(T Value)
    {
      Type enumType = typeof(T);
      // Finds the member named by Value.ToString() that is declared on T and returns the text of
      // its first MessageAttribute. A value that is not a single named member, or that has no such
      // attribute, makes this lookup throw instead of returning null.
      return ((MessageAttribute)(enumType.GetMember(Value.ToString()).FirstOrDefault(m => m.DeclaringType == enumType).GetCustomAttributes(typeof(MessageAttribute), false))[0]).Message;
    }
  }
  public static class Helper
  {
    /// <summary>
    /// The GetParameterValue overrides put this separator between the numeric parts of a location.
    /// </summary>
    public const char ParamSeperator = ',';
    public const char ParamValueCharacter = '=';

    public static string GetAppName => System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);

    public static string GetAppVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

    public static string GetAppFolder => System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

    public static string GetMessage<T>(this T Value) where T : Enum => MessageAttribute.GetMessage(Value);
  }

  public static class ConsoleEx
  {
    public static void WriteLine(string Line, ConsoleColor Color)
    {
      // The previous colour is saved and restored so that later console output keeps its colour.
      ConsoleColor Old = Console.ForegroundColor;
      Console.ForegroundColor = Color;
      Console.WriteLine(Line);
      Console.ForegroundColor = Old;
    }
    public static void Write(string Text, ConsoleColor Color)
    {
      ConsoleColor Old = Console.ForegroundColor;
      Console.ForegroundColor = Color;
      Console.Write(Text);
      Console.ForegroundColor = Old;
    }
  }

  public class Location : IComparable<Location>
  {
    public string LocationString { get; }

    public Location(string Location)
    {
      LocationString = Location;
    }

    /// <summary>
    /// Equality here is an ordinal comparison of the raw strings, and a missing string on the other
    /// side gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
      Location otherLocation = obj as Location;

      if (otherLocation == null || otherLocation.LocationString == null)
        return false;

      return otherLocation.LocationString.Equals(LocationString);
    }

    public override int GetHashCode()
    {
      return LocationString.GetHashCode();
    }

    public override string ToString()
    {
      return LocationString;
    }

    public int CompareTo(Location other)
    {
      return LocationString.CompareTo(other.LocationString);
    }

    /// <summary>
    /// The base form wraps the raw text in double quotes, so abc becomes "abc".
    /// </summary>
    public virtual string GetParameterValue => "\"" + LocationString + "\"";
  }

  public class USBLocation : Location, IComparable<USBLocation>
  {
    public uint Port { get; }
    public uint Hub { get; }

    /// <summary>
    /// Group 1 takes the four digits after the first "_#" and group 2 the four digits at the end,
    /// so "Port_#0003.Hub_#0001" gives Port 3 and Hub 1.
    /// </summary>
    static System.Text.RegularExpressions.Regex USBRegex = new System.Text.RegularExpressions.Regex("^.*_#([\\d]{4}).*_#([\\d]{4})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    public USBLocation(string USBLocation) : base(USBLocation)
    {
      System.Text.RegularExpressions.Match match = USBRegex.Match(USBLocation);

      if (!match.Success)
        throw new ArgumentException("Parameter is no USB-Location");

      // Leading zeros are dropped by the conversion, so "0003" becomes 3.
      Port = Convert.ToUInt32(match.Groups[1].Value);
      Hub = Convert.ToUInt32(match.Groups[2].Value);
    }

    /// <summary>
    /// The values are zero-padded to four digits so the generated text matches USBRegex. For
    /// example, Port 3 and Hub 1 produce "Port_#0003.Hub_#0001".
    /// </summary>
    public USBLocation(uint Port, uint Hub) : base(string.Format("Port_#{0:D4}.Hub_#{1:D4}", Port, Hub))
    {
      this.Port = Port;
      this.Hub = Hub;
    }

    public static bool IsUSBLocation(string Location)
    {
      return USBRegex.IsMatch(Location);
    }

    public override bool Equals(object obj)
    {
      USBLocation loc = obj as USBLocation;

      if (loc == null)
        return false;

      // Only the numbers are compared, so two texts that differ outside the digits are still
      // equal.
      return Hub == loc.Hub && Port == loc.Port;
    }

    public override int GetHashCode()
    {
      // The hash combines both numbers with XOR, so Hub 1 and Port 3 hash to 1 ^ 3 = 2.
      return Hub.GetHashCode() ^ Port.GetHashCode();
    }

    /// <summary>
    /// Locations are ordered by hub first, and port breaks ties.
    /// </summary>
    public int CompareTo(USBLocation other)
    {
      int ret = Hub.CompareTo(other.Hub);

      if (ret == 0)
        ret = Port.CompareTo(other.Port);

      return ret;
    }

    /// <summary>
    /// Hub comes before Port and no quotes are added, so Hub 1 and Port 3 give "1,3".
    /// </summary>
    public override string GetParameterValue => string.Format("{0}{1}{2}", Hub, Helper.ParamSeperator, Port);
  }

  public class PCILocation : Location, IComparable<PCILocation>
  {
    public uint Bus { get; }
    public uint Device { get; }
    public uint Function { get; }

    /// <summary>
    /// The pattern needs three digit runs, each preceded by a space, with commas between them. "PCI
    /// bus 2, device 0, function 1" yields Bus 2, Device 0 and Function 1.
    /// </summary>
    static System.Text.RegularExpressions.Regex PCIRegex = new System.Text.RegularExpressions.Regex("^.* ([\\d]+),.* ([\\d]+),.* ([\\d]+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    public PCILocation(string PCILocation) : base(PCILocation)
    {
      System.Text.RegularExpressions.Match match = PCIRegex.Match(PCILocation);

      if (!match.Success)
        throw new ArgumentException("Parameter is no PCI-Location");

      Bus = Convert.ToUInt32(match.Groups[1].Value);
      Device = Convert.ToUInt32(match.Groups[2].Value);
      Function = Convert.ToUInt32(match.Groups[3].Value);
    }

    /// <summary>
    /// The generated text has the same shape that PCIRegex parses.
    /// </summary>
    public PCILocation(uint Bus, uint Device, uint Function) : base(string.Format("PCI bus {0}, device {1}, function {2}", Bus, Device, Function))
    {
      this.Bus = Bus;
      this.Device = Device;
      this.Function = Function;
    }

    public override bool Equals(object obj)
    {
      PCILocation loc = obj as PCILocation;

      if (loc == null)
        return false;

      return Bus == loc.Bus && Device == loc.Device && Function == loc.Function;
    }

    public override int GetHashCode()
    {
      return Bus.GetHashCode() ^ Device.GetHashCode() ^ Function.GetHashCode();
    }

    public static bool IsPCILocation(string Location)
    {
      return PCIRegex.IsMatch(Location);
    }

    /// <summary>
    /// Locations are ordered by bus, then device, then function.
    /// </summary>
    public int CompareTo(PCILocation other)
    {
      int ret = Bus.CompareTo(other.Bus);

      if (ret == 0)
        ret = Device.CompareTo(other.Device);

      if (ret == 0)
        ret = Function.CompareTo(other.Function);

      return ret;
    }

    /// <summary>
    /// Bus 2, Device 0 and Function 1 give "2,0,1".
    /// </summary>
    public override string GetParameterValue => string.Format("{0}{1}{2}{3}{4}", Bus, Helper.ParamSeperator, Device, Helper.ParamSeperator, Function);
  }

  public static class LocationFactory
  {
    public static Location CreateLocation(string Location)
    {
      // PCI is tested before USB, and text matching neither pattern is kept unparsed.
      if (PCILocation.IsPCILocation(Location))
        return new PCILocation(Location);
      else if (USBLocation.IsUSBLocation(Location))
        return new USBLocation(Location);
      else
        return new Location(Location);
    }

    /// <summary>
    /// Null for a device with no location.
    /// </summary>
    public static Location CreateLocation(Native.Device Device)
      => string.IsNullOrEmpty(Device.Location) ? null : CreateLocation(Device.Location);
  }

  internal struct IPAddress
  {
    public string IP { get; }
    public string SubNet { get; }

    public IPAddress(string IP, string SubNet)
    {
      this.IP = IP;
      this.SubNet = SubNet;
    }

    public override string ToString()
    {
      return IP + " " + SubNet;
    }
  }

  internal struct GatewayAddress
  {
    public string Gateway { get; }
    public UInt16 Metric { get; }

    public GatewayAddress(string Gateway, UInt16 Metric)
    {
      this.Gateway = Gateway;
      this.Metric = Metric;
    }

    public override string ToString()
    {
      return String.Format("{0} Metric: {1}", Gateway, Metric);
    }
  }
}
