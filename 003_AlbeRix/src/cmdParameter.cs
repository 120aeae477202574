/*
 * Parses command-line arguments into an Options object for listing and configuring network
 * adapters, prints help, and can turn an adapter's current IPv4 setup back into a command line.
 * ParseArguments strips each argument's leading / or - and pre-scans every argument for /force. It
 * then tries the first argument against the standalone table, and a standalone match ends parsing.
 * Otherwise every argument must match one entry of the configuration table, whose lambdas check
 * the value and write into Options. After that, cross-argument rules are checked: exactly one
 * adapter filter, no changes alongside /display, and a gateway needs an address. ShowHelp reads
 * the same two tables, so a command added to a table also appears in help.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

using BkNetCfgDll.NET;
using static BkNetCfgDll.NET.BkNetCfgDll;
using System.IO;

namespace AlbeRix
{
    using Logger;

    /// <summary>
    /// Keys, regexes and command tables are static, so an instance only carries the logger used by
    /// ParseArguments and ShowHelp.
    /// </summary>
    class cmdParameter
    {
        #region Properties

        /// <summary>
        /// Argument keys as typed after / or -, matched through Command; the same constants build
        /// help text and BuildCommand output, so renaming one changes all of them together.
        /// </summary>
        public const string PHardwareId = "hardwareid";
        public const string PNicAlias = "alias";
        public const string PPCIRootBusID = "pcirootbusid";
        public const string PPCIRootBusLocation = "pcirootbuslocation";
        public const string PInstallProtocol = "iprotocol";
        public const string PLocation = "location";
        public const string PName = "name";
        public const string PSetNameByAlias = "setnamebyalias";
        public const string PSetFriendlyNameByAlias = "setfriendlynamebyalias";
        public const string PFriendlyName = "friendlyname";
        public const string PeProtocol = "eprotocol";
        public const string PdProtocol = "dprotocol";
        public const string PTCPRegistry = "tcpipreg";
        public const string PDNS = "dns";
        /// <summary>
        /// PDNSAUTO is a value for /dns, not a key of its own; PEnableDHCP is the single-letter
        /// flag /d.
        /// </summary>
        public const string PDNSAUTO = "auto";
        public const string PEnableDHCP = "d";
        public const string PIPv4 = "ipv4";
        public const string PIPv6 = "ipv6";
        public const string PMetric = "metric";
        public const string PIPAddress = "address";
        public const string PGateway = "gateway";
        public const string PList = "list";
        public const string PForce = "force";
        public const string PListAll = "listall";
        public const string PRemoveAllHidden = "removehidden";
        public const string PRestoreNetwork = "restorenetwork";
        public const string PExport = "export";
        public const string PImport = "import";
        public const string PDisplay = "display";
        public const string PInstallDriver = "installdriver";

        /// <summary>
        /// Either key anywhere in the arguments switches ParseArguments into help mode.
        /// </summary>
        readonly static string[] HelpArgs = new string[] { "help", "?" };
        static readonly Regex IPRegex = new Regex("^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");



        private readonly ILogger Logger;
        #endregion

        public cmdParameter(ILogger Logger)
        {
            this.Logger = Logger;
        }

        #region Functions
        /// <summary>
        /// Returns true when parsing succeeded or help was shown (options.ShowHelp tells these
        /// apart), and false after logging the reason. Options is filled in place, so after a false
        /// result it may be partly set.
        /// </summary>
        public bool ParseArguments(string[] args, Options options)
        {
            Logger.LogMessage("Arguments: " + string.Join(" ", args), false, ELogMessageType.Info);
            // On an empty array All is true, so no arguments falls through to the help branch
            // below and returns true.
            if (!args.All(x => x.StartsWith("/") || x.StartsWith("-")))
            {
                ShowHelp();
                return false;
            }
            // Only the first character is removed, so "/name=x" and "-name=x" both become
            // "name=x".
            args = args.Select(x => x.Substring(1)).ToArray();

            // With more than one argument the first is taken as the help topic, e.g. "/name /?"
            // becomes ["name","?"] and shows the detailed help for name; a lone "/?" shows general
            // help.
            if (args.Any(x => HelpArgs.Any(h => Command.IsParameter(x, h))) || args.Length == 0)
            {
                options.ShowHelp = true;
                ShowHelp(args.Length > 1 ? args[0] : "");

                return true;
            }

            

            // /force is scanned in every position before anything else, so it is already set when
            // a standalone command returns early below.
            foreach (var x in args)
                ForceCommand.CheckParameter(x, options, Logger);

            // Standalone commands are only tried against the first argument. "/list /force" sets
            // List and Force and returns here, but "/force /list" does not match here and later
            // fails with "Invalid parameter given: list".
            foreach (var x in PSoloCommands)
            {
                var r = x.CheckParameter(args[0], options, Logger);
                if (r != null)
                    return r.Value;
            }

            // IPv4 is the default family, so /ipv4 only restates it.
            options.IPType = Options.eIPType.IPv4;

            foreach (var arg in args)
            {
                bool bMatch = false;
                // Each result is read as: null means not this command, so try the next; false
                // means it matched but its value was rejected; true means it was handled.
                foreach (var cmd in PConfigCommands)
                {
                    var r = cmd.CheckParameter(arg, options, Logger);

                    if (r == false)
                    {
                        Logger.LogMessage("Failed to parse: " + arg, true, ELogMessageType.Info);
                        return false;
                    }
                    if (r == true)
                    {
                        bMatch = true;
                        break;
                    }
                }

                if (!bMatch)
                {
                    Logger.LogMessage("Invalid parameter given: " + arg, true, ELogMessageType.Info);
                    return false;
                }
            }

            // Exactly one adapter filter is required: without one there is nothing to select an
            // adapter by.
            int filterCount = new[] { !string.IsNullOrEmpty(options.NicAlias), !string.IsNullOrEmpty(options.HardwareId), options.Location != null, !string.IsNullOrEmpty(options.PCIRootBusID), !string.IsNullOrEmpty(options.PCIRootBusLocation) }.Count(x => x);
            if (filterCount == 0)
            {
                Logger.LogMessage(string.Format("Missing /{0}, /{1}, /{2}, /{3} or /{4}", PNicAlias, PLocation, PHardwareId, PPCIRootBusID, PPCIRootBusLocation), true, ELogMessageType.Info);
                return false;
            }

            if (filterCount > 1)
            {
                Logger.LogMessage(string.Format("Only use one of /{0}, /{1}, /{2}, /{3} or /{4}", PNicAlias, PLocation, PHardwareId, PPCIRootBusID, PPCIRootBusLocation), true, ELogMessageType.Info);
                return false;
            }

            // /display only reads the configuration, so any setting collected from a configuration
            // command makes the call fail.
            if (options.DisplayConfig)
            {
                // StaticDNS stays null until /dns is given, and "?." makes a null list compare as
                // not greater than zero. /dns=auto leaves an empty list, so it also passes.
                if (options.EnableDHCP != null || options.FriendlyName != null || options.Name != null || options.IFMetric != null || options.IPs.Count > 0 || options.Gateways.Count > 0 || options.Protocols.Count > 0 || options.TCPIPRegistrySettings.Count > 0 || options.StaticDNS?.Count > 0)
                {
                    Logger.LogMessage(string.Format("Can't configure adapter when using /{0} command", PDisplay), true, ELogMessageType.Info);
                    return false;
                }
            }

            // /address and /gateway both set EnableDHCP to false, so this catches a gateway given
            // without an address. If /d comes after /gateway, EnableDHCP is true again and this
            // check is skipped.
            if (options.EnableDHCP == false && options.Gateways.Count > 0 && options.IPs.Count == 0)
            {
                Logger.LogMessage(string.Format("/{0} parameter requires /{1} parameter", PGateway, PIPAddress), true, ELogMessageType.Info);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty or null Parameter prints the usage text and every command grouped by
        /// CommandGroup. Otherwise only the one command whose key matches, ignoring case, is
        /// printed with its long description.
        /// </summary>
        public void ShowHelp(string Parameter = null)
        {
            List<Command> commands = PSoloCommands.Concat(PConfigCommands).ToList();
            if (string.IsNullOrEmpty(Parameter))
            {
                Logger.LogMessage(Helper.GetAppName + @" {network adapter filter} [adapter options]

Description:
    AlbeRix lists and configures network adapter inside of a Windows system.
    Using an abstraction layer for supported privalix device series - see /alias for more information
", true, ELogMessageType.Info);

                // Padding every key to the longest key keeps the " - " separators lined up across
                // all groups.
                int iLongestKey = commands.Select(x => x.Key.Length).Max();

                // Commands are sorted by key and then grouped, so each group prints its keys
                // alphabetically and the groups appear in order of their CommandGroup value.
                commands.OrderBy(x => x.Key).GroupBy(x => x.CommandGroup).OrderBy(x => x.Key).ToList().ForEach(group =>
                {
                    Logger.LogMessage(string.Format(@"{0} commands:
{1}
", group.Key, string.Join(Environment.NewLine,
group.Select(f => "    /" + f.Key.PadRight(iLongestKey) + " - " + f.ShortMessage).ToList())), true, ELogMessageType.Info);
                });



                Logger.LogMessage(@"
For more information about these options and their arguments, specify an
option immediately before /?.

    Examples:
        " + Helper.GetAppName + " /" + PPCIRootBusID + " /?" + @"
        " + Helper.GetAppName + " /" + PNicAlias + " /?" + @"
        " + Helper.GetAppName + " /" + PList + " /?" + @"
        " + Helper.GetAppName + " /" + PName + " /?" + @"
", true, ELogMessageType.Info);

            }
            else
            {
                // Both tables are searched, including /force through PConfigCommands, so any key
                // accepted by ParseArguments has a detailed help entry.
                var m = commands.Where(x => x.Key.Equals(Parameter, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                if (m == null)
                {
                    Logger.LogMessage("Unknown command", true, ELogMessageType.Info);
                    return;
                }

                Logger.LogMessage("/" + m.Key + " - " + m.ShortMessage + "\r\n\r\n" + m.LongMessage, true, ELogMessageType.Info);
            }
        }

        /// <summary>
        /// Builds a command line that would reapply the adapter's IPv4 setup. It selects the
        /// adapter by PCI root bus hardware id and child index, then adds its driver inf, name,
        /// enabled and disabled bindings, DNS servers, and either /d or its static addresses and
        /// gateways.
        /// </summary>
        public static string BuildCommand(NetworkAdapter NetworkAdapter)
        {
            var DNS = NetworkAdapter.GetDNS(Options.eIPType.IPv4);

            // Every key=value pair is wrapped in double quotes so that names or inf paths with
            // spaces stay one argument. With no IPv4 DNS servers, "/dns=auto" is written, which
            // /dns parses back into an empty list.
            string s = Helper.GetAppName + string.Format(" \"/{0}={1},{2}\"", PPCIRootBusID, NetworkAdapter.PCIRootBusHardwareId, NetworkAdapter.PCIRootBusChildIndex) +
                        @" ""/" + PInstallDriver + "=" + NetworkAdapter.InfFile + @""" ""/" + PName + "=" + NetworkAdapter.Name + @""" ""/" + PeProtocol + "=" + string.Join(",", NetworkAdapter.Bindings.Where(x => x.Enabled).Select(x => x.Name).ToList()) + @""" ""/" + PdProtocol + "=" + string.Join(",", NetworkAdapter.Bindings.Where(x => !x.Enabled).Select(x => x.Name).ToList()) + @""" ""/" + PDNS + "=" + (DNS.Count == 0 ? PDNSAUTO : string.Join(",", DNS)) + @"""";

            string d = "";
            // With DHCP enabled only /d is added and static entries are left out. Otherwise, for
            // example, one address and one gateway of metric 10 add "/address=IP,mask" and
            // "/gateway=GW,10".
            if (NetworkAdapter.DHCPIsEnabled(Options.eIPType.IPv4))
            {
                d = " /" + PEnableDHCP;
            }
            else
            {
                foreach (var IP in NetworkAdapter.GetIPAddress(Options.eIPType.IPv4))
                {
                    d += @" ""/" + PIPAddress + "=" + IP.IP + "," + IP.SubNet + @"""";
                }

                foreach (var GW in NetworkAdapter.GetStaticGateway(Options.eIPType.IPv4))
                {
                    d += string.Format(" \"/{0}={1},{2}\"", PGateway, GW.Gateway, GW.Metric);
                }
            }

            return s + d;
        }

        #endregion


        #region Commands
        /// <summary>
        /// /force is kept as a separate field so ParseArguments can scan every argument for it, and
        /// it is also listed in PConfigCommands so it passes the per-argument match loop.
        /// </summary>
        static readonly SingleCommand ForceCommand = new SingleCommand(PForce, "supress all queries and force run all commands", "", ECommandGroup.Configuration, (o, Logger) => o.Force = true);

        /// <summary>
        /// Standalone commands act on all adapters or list them and need no adapter filter.
        /// ParseArguments only tries them against the first argument, and the first match decides
        /// the result.
        /// </summary>
        static readonly Command[] PSoloCommands = new Command[]
        {
            new SingleCommand(PList, "lists vailable network adapters", $"Use this command to list network adapter", ECommandGroup.Standalone, (o, Logger) => o.List = true),
            new SingleCommand(PListAll, "lists all available network adapters (even hidden)", $"Use this command to list all network adapter", ECommandGroup.Standalone, (o, Logger) => { o.List = true; o.ShowHidden = true; }),
            new SingleCommand(PRemoveAllHidden, "Removes all hidden network devices", $@"When the user restores an Image to another IPC - It might happen that old network are hidden inside the system which blocks names or ip address

                Use this command to remove all hidden devices from the system
", ECommandGroup.Standalone, (o, Logger) => o.RemoveAllHidden = true),
            new SingleCommand(PRestoreNetwork, "Restore an old network configuration", $@"Enables the user to restore an old configuration.

This can happen when a FCxxxx-Card is changed or an image is restored to a different IPC.

Use /{PForce} to suppress query of nic selection. Use with care!
", ECommandGroup.Standalone, (o, Logger) => o.RestoreNetwork = true),
            new SingleCommand(PSetNameByAlias, "set the privalix network alias as name for all adapters", $@"Some users might want to have the privalix alias as an adapter name to identify their adapters

This function assigns the alias as adpater name using the /{PName} parameter for all adapters
When no alias is available for an adapter nothing is changed", ECommandGroup.Standalone, (o, Logger) => o.SetNameByAlias = true),
            new SingleCommand(PSetFriendlyNameByAlias, "set the privalix network alias as friendlyname for all adapters", $@"Some users might want to have the privalix alias as an friendlyname to identify their adapters

This function assigns the alias as adpater name using the /{PFriendlyName} parameter for all adapters
When no alias is available for an adapter nothing is changed", ECommandGroup.Standalone, (o, Logger) => o.SetFriendlyNameByAlias = true),
            new ParameterCommand<string>(PInstallProtocol, "binds the given protocol to all network adapters", $"Assign the named protocol to all network adapters", ECommandGroup.Standalone, (o,protocol, Logger) => { o.InstallProtocol = protocol; }),
        };

        /// <summary>
        /// Adapter filters and configuration settings. Every argument that is not a standalone
        /// command must match one entry here, and exactly one filter entry must be set once all
        /// arguments are read.
        /// </summary>
        static readonly Command[] PConfigCommands = new Command[]
        {
            new SingleCommand(PDisplay, "display the current configuration of a network adpater", $"You can view the current settings for a network adapter using the /{PDisplay} command", ECommandGroup.Configuration, (o,Logger) => o.DisplayConfig = true),
            
            new ParameterCommand<string>(PHardwareId, "use hardwareid to identify an adapter", $@"Use /{PList} to find the hardwareid for your adapter

You can identify an adapter using the hardwareid of your network card. This is the most basic identification.

Usage:
    Adapter 1: PCI\VEN_8086&DEV_15B7
    Adapter 2: PCI\VEN_8086&DEV_1533


    To configure Adapter 1: " + Helper.GetAppName + @" /" + PHardwareId + @"=""PCI\VEN_8086&DEV_15B7"" ...
    To configure Adapter 2: " + Helper.GetAppName + @" /" + PHardwareId + @"=""PCI\VEN_8086&DEV_1533"" ...", ECommandGroup.Filter, (o, hardwareid, Logger) => { o.HardwareId = hardwareid; }),
            new ParameterCommand<string>(PNicAlias, "unique | use the alias to identity an adapter (only supported on privalix devices)", $@"Use /{PList} to find the alias for your adapter

The alias the same for the same every Privalix ePC/IPC PC series.

You can use the alias to configure multiple generation of a privalix series.
For example NIC-00 is the same on C6930-0030 and C6930-0070

Usage:
    Adapter 1: PCI\VEN_8086&DEV_15B7 | NIC-00
    Adapter 2: PCI\VEN_8086&DEV_1533 | NIC-01

    To configure Adapter 1: " + Helper.GetAppName + @" /" + PNicAlias + @"=""NIC-00"" ...
    To configure Adapter 2: " + Helper.GetAppName + @" /" + PNicAlias + @"=""NIC-01"" ...", ECommandGroup.Filter,  (o, alias, Logger) => { o.NicAlias = alias; }),
            new ParameterCommand<string>(PLocation, "unique | used to identify an adapter when multiple adapters are found", $@"Use /{PList} to find the location for your adapter

Usage:
    Adapter 1: Location: 8,0,0
    Adapter 2: Location: 5,0,0


    To configure Adapter 1: " + Helper.GetAppName + $@" /{PLocation}=8,0,0 ...
    To configure Adapter 2: " + Helper.GetAppName + $@" /{PLocation}=5,0,0 ...", ECommandGroup.Filter, (o,sLocation, Logger) =>
            {
                // When every comma-separated part is an unsigned number, two parts make a USB
                // location and three parts a PCI location, e.g. "8,0,0" becomes
                // PCILocation(8,0,0). Any other count of parts, or any part that is not a number,
                // makes the whole text a plain Location.
                var s = sLocation.Split(Helper.ParamSeperator);

                if (s.All(x => uint.TryParse(x, out _)))
                {
                    var Locations = s.Select(uint.Parse).ToArray();


                    if (Locations.Length == 2)
                    {
                        o.Location = new USBLocation(Locations[0], Locations[1]);
                    }
                    else if (Locations.Length == 3)
                    {
                        o.Location = new PCILocation(Locations[0], Locations[1], Locations[2]);
                    }
                    else
                    {
                        o.Location = new Location(sLocation);
                    }
                }
                else
                {
                    o.Location = new Location(sLocation);
                }
            }),
            new ParameterCommand<string[]>(PPCIRootBusID, "used to specify the parent root bus of network adapter", $@"This option can be used instead of /{PLocation}

When multiple adapters are assembled on one root bus you need to specify the index of the adapter

Use /{PList} to find the parent root bus id / childindex for your adapter

Usage:
    Root PCI\VEN_8086&DEV_A119

    Adapter 1: PCI\VEN_8086&DEV_1533
    Adapter 2: PCI\VEN_8086&DEV_1533
    Adapter 3: PCI\VEN_8086&DEV_15B7

            ------ Adapter 1 (index 0)
    Root---|
            ------ Adapter 2 (index 1)
           | 
            ------ Adapter 3 (index 2)

    To configure Adapter 1: " + Helper.GetAppName + $@" /{PPCIRootBusID}=""PCI\VEN_8086&DEV_A119,0""  
    To configure Adapter 2: " + Helper.GetAppName + $@" /{PPCIRootBusID}=""PCI\VEN_8086&DEV_A119,1""
    To configure Adapter 3: " + Helper.GetAppName + $@" /{PPCIRootBusID}=""PCI\VEN_8086&DEV_A119,2""", ECommandGroup.Filter, (o, PCIRootBus, Logger) => { 
                // The first element is the root bus hardware id and the optional second is the
                // child index, which defaults to 0. For example "PCI\VEN_8086&DEV_A119,1" gives
                // index 1, while a non-numeric index raises FormatException and returns false.
                try { 
                    o.PCIRootBusID = PCIRootBus[0]; 
                    o.PCIRootBusIndex = PCIRootBus.Length > 1 ? Convert.ToUInt32(PCIRootBus[1]) : 0; 

                    return true; 
                } catch (FormatException) { } 

                return false; 
            }),
            new ParameterCommand<string[]>(PPCIRootBusLocation, "unique | used to specify the parent root bus of network adapter", $@"This option can be used instead of /{PPCIRootBusID}

Use /{PList} to find the parent root bus location / childindex for your adapter

Usage:
    Root 1: PCI\VEN_1022&DEV_15D3 PCI bus 0, device 1, function 1
    Root 2: PCI\VEN_1022&DEV_15D3 PCI bus 0, device 1, function 2

    Adapter 1: PCI\VEN_8086&DEV_1533 on Root 1
    Adapter 2: PCI\VEN_8086&DEV_1533 on Root 2


    Root 1 ------ Adapter 1 (index 0)
    Root 2 ------ Adapter 2 (index 0)

    To configure Adapter 1: "+ Helper.GetAppName + $@" /{PPCIRootBusLocation}=""PCI bus 0, device 1, function 1,0""  
    To configure Adapter 2: "+ Helper.GetAppName + $@" /{PPCIRootBusLocation}=""PCI bus 0, device 1, function 1,0""", ECommandGroup.Filter, (o, PCIRootBus, Logger) => { 
                // A root bus location holds commas itself, so the last element is the child index
                // (0 when there is only one element) and the ones before it, joined again, are the
                // location.
                try { 
                    // Math.Max keeps a one-element value as the location instead of taking
                    // nothing. Four elements ending in "0" give the first three rejoined with
                    // commas and index 0.
                    o.PCIRootBusLocation = string.Join(",", PCIRootBus.Take(Math.Max(PCIRootBus.Length - 1, 1))); 
                    o.PCIRootBusIndex = PCIRootBus.Length > 1 ? Convert.ToUInt32(PCIRootBus.Last()) : 0; 

                    return true; 
                } catch (FormatException) { } 

                return false; 
            }),
            new ParameterCommand<string>(PInstallDriver, "installs the given driver", $@"Installs a driver for the selected network adapter

The driver will be added to the Windows driverstore when its not available yet.

usage:
{Helper.GetAppName} /{PInstallDriver}=<infpath>
", ECommandGroup.Configuration, (o, driverpath, Logger) => { if (!File.Exists(driverpath)) { Logger.LogMessage(driverpath + " was not found", true, ELogMessageType.Info); return false; } o.InstallDriver = driverpath; return true; }),
            new ParameterCommand<string>(PName, "change the name of the adapter", $@"The name of a network adapter is used to identify the adapter inside of the windows system

Note: The name must be unique across the system!
{Helper.GetAppName} will automatically change the name of a duplicated adapter to NET_TEMP_<RND>

usage:
{Helper.GetAppName} /{PNicAlias}=NIC-00 /{PName}=<Name of adapter>", ECommandGroup.Configuration, (o, name, Logger) =>
            {
                // Allows one or more characters, none of them a backslash, slash, colon, question
                // mark, asterisk, pipe, angle bracket or tab.
                Regex check = new Regex("^[^\\\\\\/:?*|<>\\t]+$");

                if (check.IsMatch(name))
                {
                    o.Name = name; 
                    return true;
                }
    
                Logger.LogMessage("Invalid name - Pattern: ^[^\\\\\\/:?*|<>\\t]+$", true, ELogMessageType.Info);
    
                return false;
            }),
            ForceCommand,
            new ParameterCommand<string>(PFriendlyName, "set the friendly name for the network adapter", $@"The friendlyname is used in the windows device manager or TcRteInstall to identifiy the networkcard

usage:
{Helper.GetAppName} /{PNicAlias}=NIC-00 /{PFriendlyName}=<Friendlyname of adapter>", ECommandGroup.Configuration, (o, friendlyname, Logger) => o.FriendlyName = friendlyname),
            new ParameterCommand<string[]>(PeProtocol, "enables a network protocol", $@"This function can be used enable one of the bound network bindings.
To see all available bindings for an adapter use the /{PDisplay} command

usage:
{Helper.GetAppName} /{PNicAlias}=NIC-00 /{PeProtocol}=<protocol1>,<protocol2>", ECommandGroup.Configuration, (o, protocol, Logger) => o.Protocols.AddRange(protocol.Select(s => new Options.Protocol(s, true)))
            ),
            new ParameterCommand<string[]>(PdProtocol, "disables a network protocol", $@"This function can be used disable one of the bound network bindings.
To see all available bindings for an adapter use the /{PDisplay} command

usage:
{Helper.GetAppName} /{PNicAlias}=NIC-00 /{PdProtocol}=<protocol1>,<protocol2>", ECommandGroup.Configuration, (o, protocol, Logger) => o.Protocols.AddRange(protocol.Select(s => new Options.Protocol(s, false)))
            ),
            new ParameterCommand<string>(PTCPRegistry, "set custom tcpip registry settings", $@"Sometimes it is helpful to set custom tcpip settings for your adapter
You might specify this command multiple times...

usage:
{Helper.GetAppName} /{PNicAlias}=NIC-00 /{PTCPRegistry}=""<Key>#<Value>#<Type>""

For more information see: https://docs.microsoft.com/en-us/troubleshoot/windows-client/networking/tcpip-and-nbt-configuration-parameters", ECommandGroup.Configuration, (o, tcpipreg, Logger) =>
            {
                // The pattern is anchored and matches a single Name#Value#Type triple, with
                // neither name nor value allowed to contain '#'. Text that does not match returns
                // false without its own message, so ParseArguments logs "Failed to parse".
                Regex r = new Regex("^((?<Name>[^#]+)#(?<Value>[^#]+)#(?<Type>(REG_DWORD|REG_SZ|REG_QWORD)))$");
                var m = r.Match(tcpipreg);
                if (m.Success)
                {
                    // With an anchored single triple each group has one capture, so the loop below
                    // adds exactly one registry setting per /tcpipreg argument; repeating the
                    // argument adds more.
                    var Names = m.Groups["Name"].Captures;
                    var Values = m.Groups["Value"].Captures;
                    var Type = m.Groups["Type"].Captures;

                    for (int i = 0; i < Names.Count; i++)
                    {
                        Microsoft.Win32.RegistryValueKind RegistryType;
                        // The registry type name is mapped to a RegistryValueKind; a name outside
                        // the switch logs an error and rejects the argument.
                        switch (Type[i].Value.ToUpper())
                        {
                            case "REG_DWORD":
                                RegistryType = Microsoft.Win32.RegistryValueKind.DWord;
                                break;
                            case "REG_QWORD":
                                RegistryType = Microsoft.Win32.RegistryValueKind.QWord;
                                break;
                            case "REG_SZ":
                                RegistryType = Microsoft.Win32.RegistryValueKind.String;
                                break;
                            case "REG_EXPAND_SZ":
                                RegistryType = Microsoft.Win32.RegistryValueKind.ExpandString;
                                break;
                            case "REG_MULTI_SZ":
                                RegistryType = Microsoft.Win32.RegistryValueKind.MultiString;
                                break;
                            default:
                                Logger.LogMessage("Unsupported registrykind", true, ELogMessageType.Info);
                                return false;
                        }

                        // The value is stored as text together with its kind, for example
                        // "TcpAckFrequency#1#REG_DWORD" gives name TcpAckFrequency, value "1" and
                        // kind DWord.
                        o.TCPIPRegistrySettings.Add(new TCPIPRegistry(Names[i].Value, Values[i].Value, RegistryType));
                    }

                    return true;
                }

                return false;
            }),
            new SingleCommand(PEnableDHCP, "enables dhcp for ipv4 or ipv6", @"You can use this function to enable dhcp for the given adapter for ipv4 or ipv6", ECommandGroup.Configuration, (o, Logger) => o.EnableDHCP = true),
            new SingleCommand(PIPv4, "specify ipv4 as family for this command", "", ECommandGroup.Configuration, (o, Logger) => o.IPType = Options.eIPType.IPv4),
            new ParameterCommand<string[]>(PIPAddress, "set a static IP and subnet mask of an adapter", @"To configure an adapter for ipv4: /address=192.168.25.2,255.255.255.0

Specify this command multiple times to set more than one ip address", ECommandGroup.Configuration, (o, address, Logger) =>
            {
                // Static addressing is chosen before the value is checked, so a rejected address
                // still leaves EnableDHCP false.
                o.EnableDHCP = false;

                // An address without a mask throws instead of returning false like the other
                // checks.
                if (address.Length < 2)
                    throw new FormatException("address requires ip and subnet mask");

                if (!IPRegex.IsMatch(address[0]))
                {
                    Logger.LogMessage("Invalid IP address", true, ELogMessageType.Info);
                    return false;
                }
                string num = "(25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})";
                var regex = new Regex("^" + num + "\\." + num + "\\." + num + "\\." + num + "$");

                if (!regex.IsMatch(address[1]))
                {
                    Logger.LogMessage("Invalid subnet mask", true, ELogMessageType.Info);
                    return false;
                }

                // Each /address adds another entry, so several static addresses can be set in one
                // call.
                o.IPs.Add(new IPAddress(address[0], address[1]));

                return true;
            }),
            new ParameterCommand<string[]>(PGateway, "set a static gateway of an adapter", @"To configure an adapter for gateway: /gateway=192.168.25.1
Some gateways require a metric: /gateway=192.168.25.1,10

This command requires the /address command

Specify this command multiple times to set more than one gateway address", ECommandGroup.Configuration, (o, Gateway, Logger) =>
            {
                // Like /address, a gateway switches the adapter to static configuration; the check
                // at the end of ParseArguments then requires an /address as well.
                o.EnableDHCP = false;

                if(Gateway.Length == 0)
                {
                    Logger.LogMessage("No gateway specified", true, ELogMessageType.Info);
                    return false;
                }

                if (!IPRegex.IsMatch(Gateway[0]))
                {
                    Logger.LogMessage("Invalid gateway", true, ELogMessageType.Info);
                    return false;
                }


                ushort iMetric = 1;
                if(Gateway.Length > 1)
                {
                    if (ushort.TryParse(Gateway[1], out var m))
                    {
                        iMetric = m;
                    }
                }

                // Gateways accumulate, so repeating /gateway adds more than one.
                o.Gateways.Add(new GatewayAddress(Gateway[0], iMetric));

                return true;
            }),
            new ParameterCommand<string[]>(PDNS, "change the dns server settings", @"You can use this function to change the dns settings for the network adapter.

Usage:
    Automatic dns server via DHCP: /dns=auto
    static dns server: /dns=192.168.178.1,192.168.178.2,...", ECommandGroup.Configuration, (o, DNS, Logger) => 
            {
                // A new list is created on every /dns, so a later /dns replaces an earlier one. An
                // empty list means automatic DNS, while null means /dns was not given.
                o.StaticDNS = new List<string>();

                // "auto" in any letter case in the first element selects automatic DNS, and any
                // elements after it are ignored.
                if (!DNS[0].Equals(PDNSAUTO, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!DNS.All(x => IPRegex.IsMatch(x)))
                    {
                        Logger.LogMessage("Invalid DNS address given", true, ELogMessageType.Info);
                        return false;
                    }

                    o.StaticDNS.AddRange(DNS);
                }
                return true;
            }),
            new ParameterCommand<int>(PMetric, "set the metric of an adapter", @"You this command to specify the metric for the interface", ECommandGroup.Configuration, (o, Metric, Logger) =>
            {
                // The value has already been converted to int by ParameterCommand; values outside
                // 1–9999 are rejected, for example 0 or 10000.
                if(Metric < 1 || Metric > 9999)
                {
                    Logger.LogMessage("Metric must be in range of 1-9999", true, ELogMessageType.Info);
                    return false;
                }

                o.IFMetric = Metric;

                return true;
            })
        };

        #endregion

    }
}
