/*
 * Configures network adapters from the command line. Main reads the parsed options and runs the
 * first mode that is set: install a protocol, rename adapters from their alias, list adapters,
 * restore settings from non-present adapters onto present ones, uninstall every non-present
 * adapter, or configure one matched adapter. Every branch ends in ExitSoftware, which logs the
 * result and turns it into the process exit code. For a restore, old adapters are paired with new
 * ones by PCI root bus ID and child index. An interactive ImportNICMatch loop then runs until each
 * kept pair has no pending action or the user aborts. The static Logger is set first in Main and
 * is shared by every other method.
 */
using BkNetCfgDll.NET;
using AlbeRix.Logger;
using AlbeRix.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlbeRix
{
	public class Program
	{
		private static class ImportActions
		{
			/// <summary>
			/// Actions that need an adapter index, typed as "name-N".
			/// </summary>
			public static readonly eImportAction[] AdapterActions = new[] {
				eImportAction.select,
				eImportAction.driver,
				eImportAction.@remove,
				eImportAction.show,
			};
			/// <summary>
			/// Actions typed on their own, without an index.
			/// </summary>
			public static readonly eImportAction[] SoloAction = new[] {
				eImportAction.startrestore,
				eImportAction.abort,
			};
			public static readonly eImportAction[] AllActions = (eImportAction[])Enum.GetValues(typeof(eImportAction));
			/// <summary>
			/// These name sequences are lazy LINQ queries, evaluated again each time they are
			/// enumerated; the two below build the input regex.
			/// </summary>
			public static IEnumerable<string> AllActionsNames = AllActions.Select(x => x.ToString());
			public static IEnumerable<string> AdapterActionsNames = AdapterActions.Select(x => x.ToString());
			public static IEnumerable<string> SoloActionNames = SoloAction.Select(x => x.ToString());

			public static void PrintActions()
			{
				// Left-aligns the command text to 12 characters, then appends the action's
				// GetMessage text. For example, "driver-X" is 8 characters, so it is padded with 4
				// spaces before "=>".
				Func<eImportAction, string, string> SelectAction = (eImportAction x, string append) => $"{$"{x}{append}",-12} => {x.GetMessage()}";

				// Adapter actions are listed first, with a "-X" suffix to show that an index is
				// needed; the solo actions follow.
				Program.Logger.LogMessage("--Actions---\r\n" + string.Join("\r\n", AdapterActions.Select(x => SelectAction(x, "-X")).Concat(SoloAction.Select(x => SelectAction(x, "")))), logType: ELogMessageType.Info);
			}
		}

		/// <summary>
		/// One restore slot: the non-present adapters that share a root bus key, and the present
		/// adapter they were joined to. It tracks which old adapter's settings will be imported and
		/// which actions are still open.
		/// </summary>
		private class ImportNICMatch
		{
			public List<NetworkAdapter> OldNics { get; private set; }
			public NetworkAdapter NewNic { get; private set; }

			public NetworkAdapter SelectedOldNIC { get; private set; }

			/// <summary>
			/// A slot can be restored only when this is false.
			/// </summary>
			public bool HasPendingAction => PendingActions.Count > 0;
			/// <summary>
			/// Set by the "remove" action. A disabled slot is left out of the table, the index
			/// numbering and the restore.
			/// </summary>
			public bool DisableRestore { get; private set; } = false;
			/// <summary>
			/// Recomputed by CheckPendingActions after each adapter action, so it always reflects
			/// the current selection and driver.
			/// </summary>
			public HashSet<eImportAction> PendingActions = new HashSet<eImportAction>();

			private const string Header_Index = "Index";
			private const string Header_OldNIC = "Old network";
			private const string Header_NewNIC = "New network";
			private const string Header_Action = "Action required";

			public ImportNICMatch(List<NetworkAdapter> oldNics, NetworkAdapter newNic)
			{
				OldNics = oldNics;
				NewNic = newNic;
				// Auto-selects only when exactly one old adapter shares the slot. Otherwise it is
				// null, so "select" becomes pending.
				SelectedOldNIC = OldNics.Count == 1 ? OldNics[0] : null;
				// Pending actions are computed right away, so the first table already shows what
				// is missing.
				CheckPendingActions();
			}

			/// <summary>
			/// The driver is only checked once an old adapter is chosen. "driver" is pending when
			/// the old adapter has no INF, or when its INF is not the exact FilePath of any driver
			/// compatible with the new adapter's PnP ID.
			/// </summary>
			private void CheckPendingActions()
			{
				if (SelectedOldNIC == null)
				{
					PendingActions.Add(eImportAction.select);
				}
				else
				{
					PendingActions.Remove(eImportAction.select);

					if (string.IsNullOrEmpty(SelectedOldNIC.InfFile) || !NetworkAdapter.GetCompatibleDriver(NewNic.PnPDeviceID).Select(x => x.FilePath).Contains(SelectedOldNIC.InfFile))
					{
						PendingActions.Add(eImportAction.driver);
					}
					else
					{
						PendingActions.Remove(eImportAction.driver);
					}
				}
			}

			/// <summary>
			/// Shows one round of the table and handles one command. It returns true only when the
			/// caller's loop should stop: on "startrestore" with nothing pending, on "abort", or
			/// when every slot has been removed. Abort tells the caller to quit without restoring.
			/// Unmatched input, an out-of-range index and adapter actions all return false, so the
			/// table is drawn again.
			/// </summary>
			public static bool PrintNICSelection(List<ImportNICMatch> ImportNICs, out bool Abort)
			{
				Func<IEnumerable<string>, string> FormatList = (x) => string.Join(", ", x);

				// Table indexes refer to this filtered list, so they shift after a remove. For
				// example, after removing index 0 of three slots, the former index 1 becomes 0.
				List<ImportNICMatch> _ImportNetworkCards = ImportNICs.Where(x => !x.DisableRestore).ToList();
				// Each column is as wide as its longest cell or header, plus 10 characters.
				int maxCharOldNIC = Math.Max(_ImportNetworkCards.Max(x => FormatList(x.OldNics.Select(n => n.Name)).Length), Header_OldNIC.Length) + 10;
				int maxCharNewNIC = Math.Max(_ImportNetworkCards.Max(x => x.NewNic.Name.Length), Header_NewNIC.Length) + 10;
				// The width counts the pending action names; a slot with none shows "OK" instead.
				int maxCharAction = Math.Max(_ImportNetworkCards.Max(x => FormatList(x.PendingActions.Select(a => a.ToString())).Length), Header_Action.Length) + 10;
				string header_split = $"|{Header_Index,-8}|{Header_OldNIC.PadRight(maxCharOldNIC)}|{Header_NewNIC.PadRight(maxCharNewNIC)}|{Header_Action.PadRight(maxCharAction)}|";
				Program.Logger.LogMessage("---Adapters---\r\n" + header_split, logType: ELogMessageType.Info);

				int index = 0;
				foreach (ImportNICMatch ifNics in _ImportNetworkCards)
				{
					// Rows are written with Console directly rather than through Logger, so they
					// can be colored per cell.
					Console.Write("|{0,-8}|{1}|{2}|", index++, FormatList(ifNics.OldNics.Select(n => n.Name)).PadRight(maxCharOldNIC), ifNics.NewNic.Name.PadRight(maxCharNewNIC));
					List<string> actions = ifNics.PendingActions.Select(p => p.ToString()).ToList();
					if (actions.Count > 0)
					{
						ConsoleEx.Write(FormatList(actions).PadRight(maxCharAction), ConsoleColor.Red);
					}
					else
					{
						ConsoleEx.Write("OK".PadRight(maxCharAction), ConsoleColor.Green);
					}
					Console.WriteLine("|");
				}

				ImportActions.PrintActions();

				Console.Write("\r\nAction: ");
				// Matches the whole line, case-sensitively: either a solo action name, or an
				// adapter action, a hyphen and digits. For example, "driver-2" gives action
				// "driver" and index "2", while "abort" fills only the action group.
				Regex regex = new Regex("^((?'action'" + string.Join("|", ImportActions.SoloActionNames) + ")|((?'action'" + string.Join("|", ImportActions.AdapterActionsNames) + ")-(?'index'[\\d]+)))$");
				Match input = regex.Match(Console.ReadLine());
				// Clears the screen before acting, so any prompt or listing from the action starts
				// on a blank screen.
				Console.Clear();

				if (input.Success)
				{
					eImportAction action = (eImportAction)Enum.Parse(typeof(eImportAction), input.Groups["action"].Value);
					switch (action)
					{
						case eImportAction.startrestore:
							Abort = false;
							// Returns false, and so loops again, while any kept slot still has a
							// pending action.
							return _ImportNetworkCards.All(x => !x.HasPendingAction);
						case eImportAction.abort:
							Abort = true;
							return true;
						default:
							break;
					}

					// Only adapter actions reach this point, and the regex requires them to carry
					// a non-negative digit index.
					int index_match = Convert.ToInt32(input.Groups["index"].Value);
					// An index past the end is ignored and falls through to redraw the table.
					if (index_match < _ImportNetworkCards.Count)
					{
						ImportNICMatch import = _ImportNetworkCards[index_match];
						switch (action)
						{
							case eImportAction.select:
								import.ChooseNIC();
								break;
							case eImportAction.driver:
								import.ChooseDriver();
								break;
							case eImportAction.show:
								import.OldNics.ForEach(PrintNetworkAdapter);
								break;
							case eImportAction.remove:
								import.DisableRestore = true;
								Program.Logger.LogMessage($"Disabled: NIC {index_match}", logType: ELogMessageType.Info);
								// Checks the unfiltered list, so this fires when the last kept
								// slot is removed.
								if (ImportNICs.All(x => x.DisableRestore))
								{
									ConsoleEx.WriteLine("User disabled all nics for restore...abort", ConsoleColor.Red);
									Abort = true;
									return true;
								}
								break;
							default:
								break;
						}
						import.CheckPendingActions();
					}
				}

				// Reached for unmatched input and after each adapter action.
				Abort = false;
				return false;
			}

			/// <summary>
			/// Repeats until a valid index is entered. It returns without a choice when no old
			/// adapter is selected yet, when there are no compatible drivers, or when input ends.
			/// The chosen INF is written onto the selected old adapter, which ImportConfiguration
			/// later reads.
			/// </summary>
			private void ChooseDriver()
			{
				if (SelectedOldNIC == null)
				{
					Program.Logger.LogMessage("Select the old network adapter first", logType: ELogMessageType.Error);
					return;
				}
				Driver selectedDriver = null;
				List<Driver> compatibleDrivers = NetworkAdapter.GetCompatibleDriver(NewNic.PnPDeviceID);
				if (compatibleDrivers.Count == 0)
				{
					Program.Logger.LogMessage($"No compatible driver found for {NewNic.Name}", logType: ELogMessageType.Error);
					return;
				}
				do
				{
					Program.Logger.LogMessage($"Select one of the drivers (Currently: {SelectedOldNIC.InfFile ?? "None"})", logType: ELogMessageType.Info);
					int i = 0;
					// The captured i is incremented once per driver, so each printed number is
					// that driver's list position.
					compatibleDrivers.ForEach(driver => Program.Logger.LogMessage($"{i++}: {driver.Description} ({driver.FilePath})", logType: ELogMessageType.Info));
					Console.Write("Index:");
					string input = Console.ReadLine();
					if (input == null) return;
					// uint parsing rejects signs and text. The continue jumps to the loop
					// condition, and since selectedDriver is still null, the prompt repeats.
					if (!uint.TryParse(input, out uint index) || index >= compatibleDrivers.Count)
					{
						Console.Clear();
						continue;
					}
					selectedDriver = compatibleDrivers[(int)index];
				}
				while (selectedDriver == null);
				// Writes onto the old adapter object. The next CheckPendingActions then finds this
				// path among the compatible drivers and drops "driver".
				SelectedOldNIC.InfFile = selectedDriver.FilePath;
			}

			/// <summary>
			/// Repeats until the typed name matches an old adapter, ignoring case. A blank or
			/// unknown name simply asks again; the end of input returns without a selection.
			/// </summary>
			private void ChooseNIC()
			{
				NetworkAdapter selectNetAdapter = null;
				do
				{
					Console.Clear();
					Program.Logger.LogMessage("Please choose one network adapter:\n", logType: ELogMessageType.Info);
					OldNics.ForEach(x => Program.Logger.LogMessage(x.Name ?? "", logType: ELogMessageType.Info));
					Console.Write("Enter name:");
					string name = Console.ReadLine();
					if (name == null) return;
					Program.Logger.LogMessage("User selected: " + name, PrintToConsole: false, logType: ELogMessageType.Info);
					// If several names are equal ignoring case, the first one wins.
					selectNetAdapter = OldNics.FirstOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
				}

				while (selectNetAdapter == null);
				// Only the selection is stored here; the caller's CheckPendingActions then decides
				// whether "driver" is still pending.
				SelectedOldNIC = selectNetAdapter;
			}
		}

		/// <summary>
		/// ToString of each member is the exact command word the user types. The Message text is
		/// the help shown by PrintActions.
		/// </summary>
		private enum eImportAction
		{
			[Message("Select the network adapter to import")]
			select,
			[Message("Select the driver to install")]
			driver,
			[Message("Remove network adapter from import")]
			remove,
			[Message("List configuration from an old network adapter")]
			show,
			[Message("Start the restore process")]
			startrestore,
			[Message("Abort the restore process")]
			abort,
		}

		/// <summary>
		/// Must be assigned at the start of Main before any other member runs, because every method
		/// logs through it.
		/// </summary>
		private static Logger.ILogger Logger;

		private static int Main(string[] args)
		{
			Logger = new FileConsole_Logger(Helper.GetAppFolder + "\\AlbeRix.log");
			Logger.LogMessage("Privalix system network configuration", logType: ELogMessageType.Info);
			Logger.LogMessage("Version: " + Helper.GetAppVersion + "\n", logType: ELogMessageType.Info);

			Options options = new Options();
			cmdParameter parser = new cmdParameter(Logger);
			try
			{
				eErrorLevel errorLevel;
				// Modes are checked in a fixed order, and the first option that is set wins.
				// ConfigureAdapters runs only when none of the earlier modes applies.
				if (parser.ParseArguments(args, options))
				{
					if (options.ShowHelp)
					{
						return ExitSoftware(eErrorLevel.ERROR_SUCCESS);
					}

					if (!string.IsNullOrEmpty(options.InstallProtocol))
					{
						Logger.LogMessage($"Installing Protocol {options.InstallProtocol}", logType: ELogMessageType.Info);
						// Success only when the install call returns 0; any other value maps to a
						// general failure.
						return ExitSoftware(BkNetCfgDll.NET.BkNetCfgDll.InstallProtocol(options.InstallProtocol) == 0 ? eErrorLevel.ERROR_SUCCESS : eErrorLevel.ERROR_GEN_FAILURE);
					}

					if (options.SetNameByAlias)
					{
						// Only non-hidden adapters are renamed, and the full list goes to each
						// SetName call. The loop stops at the first failure, and renames already
						// done stay in place.
						List<NetworkAdapter> networkAdapters = NetworkAdapter.GetNetworkAdapters(false, Logger);
						foreach (NetworkAdapter x in networkAdapters.Where(x => x.Alias != null))
						{
							if (!x.SetName(x.Alias, networkAdapters))
							{
								return ExitSoftware(eErrorLevel.ERROR_NAME_FAILED);
							}
						}

						return ExitSoftware(eErrorLevel.ERROR_SUCCESS);
					}

					if (options.SetFriendlyNameByAlias)
					{
						// Stops at the first failed friendly-name change, and earlier changes stay
						// in place.
						foreach (NetworkAdapter x in NetworkAdapter.GetNetworkAdapters(false, Logger).Where(x => x.Alias != null))
						{
							if (!x.SetFriendlyName(x.Alias))
							{
								return ExitSoftware(eErrorLevel.ERROR_FRIENDLYNAME_FAILED);
							}
						}

						return ExitSoftware(eErrorLevel.ERROR_SUCCESS);
					}

					if (options.List)
					{
						// ShowHidden decides whether non-present adapters are included in the
						// listing.
						PrintAdapters(NetworkAdapter.GetNetworkAdapters(options.ShowHidden, Logger));
						return ExitSoftware(eErrorLevel.ERROR_SUCCESS);
					}

					if (options.RestoreNetwork)
					{
						return ExitSoftware(ImportNetworkCards(options.Force));
					}

					if (options.RemoveAllHidden)
					{
						return ExitSoftware(RemoveAllHidden());
					}

					errorLevel = ConfigureAdapters(options);
				}
				else
				{
					errorLevel = eErrorLevel.ERROR_INVALID_PARAMETER;
				}

				return ExitSoftware(errorLevel);
			}
			catch (Exception ex)
			{
				// An exception from any mode is logged and mapped to a general failure exit code.
				Logger.LogException(ex);

				return ExitSoftware(eErrorLevel.ERROR_GEN_FAILURE);
			}
		}

		private static eErrorLevel RemoveAllHidden()
		{
			List<NetworkAdapter> _RemoveNICs = NetworkAdapter.GetNetworkAdapters(true, Logger).Where(x => !x.IsPresent).ToList();

			bool uninstall_success = true;
			foreach (var nic in _RemoveNICs)
			{
				// The & operator always evaluates the right side, so every adapter is still
				// uninstalled after an earlier one fails; the result is failure if any single
				// uninstall failed.
				uninstall_success &= nic.UninstallDevice();
			}

			if (!uninstall_success) return eErrorLevel.ERROR_UNINSTALL_FAILED;

			return eErrorLevel.ERROR_SUCCESS;
		}

		private static eErrorLevel ImportNetworkCards(bool bForce)
		{
			List<NetworkAdapter> _list_networkAdapters = NetworkAdapter.GetNetworkAdapters(true, Logger);
			List<NetworkAdapter> _OldNIC = _list_networkAdapters.Where(x => !x.IsPresent).ToList();
			List<NetworkAdapter> _NewNIC = _list_networkAdapters.Where(x => x.IsPresent).ToList();
			// Groups old adapters by (root bus ID, child index) and joins each group to the
			// present adapters with the same key; anonymous-type keys compare by value. Groups
			// with no present partner, and present adapters with no old ones, are dropped. For
			// example, old A and B at (X,0) with new C at (X,0) give one slot whose OldNics is
			// [A,B], with "select" pending. If two present adapters share a key, two slots list
			// the same old adapters.
			List<ImportNICMatch> _ImportNetworkCards = _OldNIC.GroupBy(x => new { x.PCIRootBusHardwareId, x.PCIRootBusChildIndex }).Join(_NewNIC, x => x.Key, x => new { x.PCIRootBusHardwareId, x.PCIRootBusChildIndex }, (oldNICs, newNIC) => new ImportNICMatch(oldNICs.ToList(), newNIC)).ToList();


			bool bImportNetworkCard = false;
			// With no slots there is nothing to restore, and the result is success.
			if (_ImportNetworkCards.Count > 0)
			{
				// Force skips the interactive loop. Any slot still pending, for example one with
				// several old adapters, then fails in the check below.
				if (!bForce)
				{
					do
					{
						bImportNetworkCard = ImportNICMatch.PrintNICSelection(_ImportNetworkCards, out bool Abort);

						// Abort ends with success, having uninstalled and imported nothing.
						if (Abort) return eErrorLevel.ERROR_SUCCESS;
					}
					while (!bImportNetworkCard);
				}

				// Repeated here because the forced path never passed the interactive check.
				if (_ImportNetworkCards.Where(x => !x.DisableRestore).Any(x => x.HasPendingAction))
				{
					Logger.LogMessage("Unable to restore settings because of pendings action: \r\n" + string.Join("\r\n", _ImportNetworkCards.Where(x => !x.DisableRestore).Select(x => x.NewNic.PnPDeviceID + ": " + string.Join<eImportAction>(",", x.PendingActions)).ToList()), logType: ELogMessageType.Error);
					return eErrorLevel.ERROR_IMPORT_FAILED_ACTIONS_PENDING;
				}

				foreach (var import in _ImportNetworkCards.Where(x => !x.DisableRestore))
				{
					Logger.LogMessage($"Import settings from {import.SelectedOldNIC.Name} to {import.NewNic.Name}", logType: ELogMessageType.Info);
					// All old adapters in the slot are uninstalled, including unselected ones. A
					// failed uninstall stops the whole restore, and slots already imported stay
					// imported.
					foreach (var nic in import.OldNics)
					{
						if (!nic.UninstallDevice()) return eErrorLevel.ERROR_UNINSTALL_FAILED;
					}

					// Gets the selected old adapter object, whose InfFile may have been set by
					// ChooseDriver.
					eErrorLevel ifImport = import.NewNic.ImportConfiguration(import.SelectedOldNIC);

					if (ifImport != eErrorLevel.ERROR_SUCCESS)
					{
						ConsoleEx.WriteLine($"Import-failed: {import.NewNic.Name} {ifImport.GetMessage()}", ConsoleColor.Red);
						ConsoleEx.WriteLine($"Use the following commands to try again:\r\n\r\n{ifImport.GetMessage()}", ConsoleColor.Red);
						// Prints commands for every match with a selected old adapter, including
						// disabled ones and ones already imported.
						_ImportNetworkCards.Where(nicCMD => nicCMD.SelectedOldNIC != null).ToList().ForEach(nicCMD => Console.WriteLine(cmdParameter.BuildCommand(nicCMD.SelectedOldNIC)));
						// The first failed import stops the remaining slots. The commands printed
						// above cover every slot with a selected old adapter, including disabled
						// and already imported ones.
						return ifImport;
					}
					else
					{
						ConsoleEx.WriteLine($"Import succeed {import.NewNic.Name}", ConsoleColor.Green);
					}
				}
			}

			return eErrorLevel.ERROR_SUCCESS;
		}

		/// <summary>
		/// Prints a fixed-width table in which each column is as wide as its longest value or
		/// header.
		/// </summary>
		private static void PrintAdapters(List<NetworkAdapter> adapters)
		{
			string hdr_HardwareID = "HardwareId";
			string hdr_RootBusId = "RootBusId";
			string hdr_RootBusLocation = "RootBusLocation";
			string hdr_Alias = "Alias";
			string hdr_Name = "Name";
			string hdr_Location = "Location";

			int maxCharHWID = Math.Max(adapters.Max(x => x.HardwareId.Length), hdr_HardwareID.Length);
			int maxCharRootBusId = Math.Max(adapters.Max(x => x.PCIRootBusHardwareId.Length), hdr_RootBusId.Length);
			int maxCharRootBusLocation = Math.Max(adapters.Max(x => x.PCIRootBusDevice?.Location?.Length ?? 0 ), hdr_RootBusLocation.Length);
			int maxCharAlias = Math.Max(adapters.Max(x => x.Alias?.Length ?? 0), hdr_Alias.Length);
			int maxCharName = Math.Max(adapters.Max(x => x.Name.Length), hdr_Name.Length);
			int maxCharLocation = Math.Max(adapters.Max(x => x.Location?.ToString().Length ?? 0), hdr_Location.Length);

			string hdr = $"{hdr_Name.PadRight(maxCharName)}|{hdr_HardwareID.PadRight(maxCharHWID)}|{hdr_RootBusId.PadRight(maxCharRootBusId)}|{hdr_RootBusLocation.PadRight(maxCharRootBusLocation)}|{"Index",-5}|{hdr_Alias.PadRight(maxCharAlias)}|{hdr_Location.PadRight(maxCharLocation)}";
			// The rule is as long as the header line, so it frames the table.
			Logger.LogMessage(new string('-', hdr.Length), logType: ELogMessageType.Info);
			Logger.LogMessage(hdr, logType: ELogMessageType.Info);
			Logger.LogMessage(new string('-', hdr.Length), logType: ELogMessageType.Info);
			adapters.ForEach(x =>
			{
				// The child index is padded to 5, matching the "Index" header.
				Logger.LogMessage($"{x.Name.PadRight(maxCharName)}|{x.HardwareId.PadRight(maxCharHWID)}|{x.PCIRootBusHardwareId.PadRight(maxCharRootBusId)}|{(x.PCIRootBusDevice.Location ?? "").PadRight(maxCharRootBusLocation)}|{x.PCIRootBusChildIndex.ToString().PadRight(5)}|{(x.Alias ?? "").PadRight(maxCharAlias)}|{x.Location?.ToString().PadRight(maxCharLocation)}|", logType: ELogMessageType.Info);
			});
			Logger.LogMessage(new string('-', hdr.Length), logType: ELogMessageType.Info);
		}

		/// <summary>
		/// Shows the identification, driver, IPv4 settings and bindings of one adapter. Used by the
		/// "show" action and by DisplayConfig.
		/// </summary>
		private static void PrintNetworkAdapter(NetworkAdapter adapter)
		{
			// An empty DNS list is shown as "automatic", and the gateway line is left out when
			// DHCP is enabled.
			List<string> dns = adapter.GetDNS(Options.eIPType.IPv4);
			Logger.LogMessage($@"
----Identification----
DeviceInstanceId: {adapter.PnPDeviceID}

HardwareID: {adapter.HardwareId}
Location: {adapter.Location}
Privalix Alias: {adapter.Alias}
RootBus: {adapter.PCIRootBusHardwareId}
RootBus Location: {adapter.PCIRootBusDevice.Location}

ChildIndex: {adapter.PCIRootBusChildIndex}

----Name----
Name: {adapter.Name}
FriendlyName (device manager): {adapter.FriendlyName}

---Driver---
Driver: {adapter.InfFile ?? "Unknown"}

----IPv4----
Metric: {adapter.GetInterfaceMetric(Options.eIPType.IPv4)}
IPs: {(adapter.DHCPIsEnabled(Options.eIPType.IPv4) ? "DHCP" : string.Join(" | ", adapter.GetIPAddress(Options.eIPType.IPv4).Select(x => x.ToString()).ToArray()))}{(adapter.DHCPIsEnabled(Options.eIPType.IPv4) ? "" : $"\r\nGateway: {string.Join(" | ", adapter.GetStaticGateway(Options.eIPType.IPv4).Select(x => x.Gateway).ToArray())}")}
DNS: {(dns.Count == 0 ? "automatic" : string.Join(" | ", dns))}

----Bindings----
{string.Format("{0,-30} {1,-10} {2}", "Binding", "Enabled", "Displayname")}
{string.Join("\r\n", adapter.Bindings.Select(x => string.Format("{0,-30} {1,-10} {2}", x.Name, x.Enabled, x.DisplayName)).ToArray())}
", logType: ELogMessageType.Info);
		}

		/// <summary>
		/// Logging errors are swallowed so the exit code is returned unchanged. The enum's numeric
		/// value becomes the process exit code.
		/// </summary>
		private static int ExitSoftware(eErrorLevel ErrorLevel)
		{
			try
			{
				Logger.LogMessage(ErrorLevel.GetMessage(), PrintToConsole: false, logType: ELogMessageType.Info);
			}
			catch (Exception) { }

			return (int)ErrorLevel;
		}

		/// <summary>
		/// Picks the adapter by the first criterion given: alias, root bus ID plus index, root bus
		/// location plus index, location, or else a case-insensitive substring of the PnP device
		/// ID. Only non-hidden adapters are searched, and exactly one must match. For example,
		/// HardwareId "ABC" matches both "X\ABC1" and "Y\abc2", which gives too many matches.
		/// </summary>
		private static eErrorLevel ConfigureAdapters(Options options)
		{
			List<NetworkAdapter> networkAdapters = NetworkAdapter.GetNetworkAdapters(false, Logger);
			NetworkAdapter networkAdapter = null;

			int NICMatchCount = 0;
			foreach (NetworkAdapter adapter in networkAdapters)
			{
				bool matching = false;
				if (options.NicAlias != null)
				{
					matching = options.NicAlias.Equals(adapter.Alias, StringComparison.InvariantCultureIgnoreCase);
				}
				else if (options.PCIRootBusID != null)
				{
					matching = options.PCIRootBusID.Equals(adapter.PCIRootBusHardwareId, StringComparison.InvariantCultureIgnoreCase) && adapter.PCIRootBusChildIndex == options.PCIRootBusIndex;
				}
				else if (options.PCIRootBusLocation != null)
				{
					matching = options.PCIRootBusLocation.Equals(adapter.PCIRootBusDevice.Location, StringComparison.InvariantCultureIgnoreCase) && adapter.PCIRootBusChildIndex == options.PCIRootBusIndex;
				}
				else if (options.Location != null)
				{
					matching = options.Location.Equals(adapter.Location);
				}
				else
				{
					matching = adapter.PnPDeviceID.IndexOf(options.HardwareId, StringComparison.InvariantCultureIgnoreCase) >= 0;
				}

				if (matching)
				{
					networkAdapter = adapter;
					// Keeps the last match; the count is used to reject ambiguous input.
					NICMatchCount++;
				}
			}

			if (NICMatchCount == 0) return eErrorLevel.ERROR_NETWORK_NO_MATCH;
			if (NICMatchCount > 1) return eErrorLevel.ERROR_NETWORK_TO_MANY_MATCHES;

			// DisplayConfig only prints and changes nothing.
			if (options.DisplayConfig)
			{
				PrintNetworkAdapter(networkAdapter);
				return eErrorLevel.ERROR_SUCCESS;
			}

			// The steps below run in a fixed order and stop at the first failure, leaving earlier
			// changes applied. Each step is skipped when its option is unset, except bindings and
			// TCP/IP registry settings, which always run with whatever the options hold.
			Logger.LogMessage(networkAdapter.ToString(), logType: ELogMessageType.Info);

			//Install driver
			if (!string.IsNullOrEmpty(options.InstallDriver) && !networkAdapter.InstallDriver(options.InstallDriver))
			{
				return eErrorLevel.ERROR_DRIVERINSTALL_FAILED;
			}

			//Set Name
			if (!string.IsNullOrEmpty(options.Name) && !networkAdapter.SetName(options.Name, networkAdapters))
			{
				return eErrorLevel.ERROR_NAME_FAILED;
			}

			//Set Friendlyname
			if (!string.IsNullOrEmpty(options.FriendlyName) && !networkAdapter.SetFriendlyName(options.FriendlyName))
			{
				return eErrorLevel.ERROR_FRIENDLYNAME_FAILED;
			}

			//Set DHCP
			if (options.EnableDHCP == true && !networkAdapter.EnableDHCP(options.IPType))
			{
				return eErrorLevel.ERROR_ENABLE_DHCP_FAILED;
			}

			//Set static ip
			if (options.EnableDHCP == false && !networkAdapter.EnableStatic(options.IPType, options.IPs, options.Gateways))
			{
				return eErrorLevel.ERROR_STATIC_IP_FAILED;
			}

			//Set DNS
			if (options.StaticDNS != null && !networkAdapter.SetDNS(options.IPType, options.StaticDNS))
			{
				return eErrorLevel.ERROR_DNS_FAILED;
			}

			//Set interface metric
			if (options.IFMetric != null && !networkAdapter.SetInterfaceMetric(options.IPType, options.IFMetric.Value))
			{
				return eErrorLevel.ERROR_IF_METRIC_FAILED;
			}

			//Install protocols
			if (!networkAdapter.ConfigureBindings(options.Protocols.Select(x => new BkNetCfgDll.NET.BkNetCfgDll.Binding() { DisplayName = x.Name, Name = x.Name, Enabled = x.Enable }).ToList()))
			{
				// Each protocol option becomes a binding that uses its name as both Name and
				// DisplayName.
				return eErrorLevel.ERROR_PROTOCOLS_FAILED;
			}

			//Set TCPIP registry settings
			if (!networkAdapter.SetTCPIPRegSettings(options.IPType, options.TCPIPRegistrySettings))
			{
				return eErrorLevel.ERROR_TCPIP_REG_FAILED;
			}

			return eErrorLevel.ERROR_SUCCESS;
		}
	}
}
