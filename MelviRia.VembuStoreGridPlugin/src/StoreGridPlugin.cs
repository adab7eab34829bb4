/*
 * Connects the monitoring client to a StoreGrid backup server. It builds browsable pages of
 * resellers, customers, clients, backups, alarms and events, runs management commands against the
 * server, and on each data check sends one notification summing up new alarms and events. Every
 * page and command is addressed by a single int that packs a two-digit code, a three-digit second
 * parameter and a four-digit item ID. The Generate* helpers build these ints and the handlers
 * unpack them with string slicing. List pages fill per-type dictionaries keyed by item ID, and
 * detail pages and commands later read item names from them, so an item's list must be viewed
 * before the item can be opened or acted on.
 */
#region

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MM.Monitor.Client;
using MelviRia.VembuStoreGridPlugin.API;
using MelviRia.VembuStoreGridPlugin.API.Types;
using Group = MM.Monitor.Client.Group;
using Version = MM.Monitor.Client.Version;

#endregion

namespace MelviRia.VembuStoreGridPlugin
{
    /// <summary>
    /// The host drives this class through the overridden methods. The six caches and the
    /// ServerConnection field are shared by all of them, and the connection is rebuilt by Connect
    /// at the start of each page, command and notification handler.
    /// </summary>
    internal class StoreGridPlugin : ClientPlugin
    {
        /// <summary>
        /// Zero-filled placeholders for the item and second-parameter slots when a page or command
        /// needs neither. After unpacking they come back as param 0 and secondParam 0.
        /// </summary>
        private const string EMPTY_ITEMID = "0000";
        private const string EMPTY_SECONDPARAM = "000";

        //Connections
        private ServerConnection ServerConnection;

        //Caching
        private readonly Dictionary<int, Reseller> ResellerCache = new Dictionary<int, Reseller>();
        /// <summary>
        /// Each cache maps an item's numeric ID, parsed from the server's string ID, to the object
        /// from the first listing that showed it. Detail pages and commands read names from here by
        /// the ID unpacked from the page or command int, and a missing entry throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, Customer> CustomerCache = new Dictionary<int, Customer>();
        private readonly Dictionary<int, Client> ClientCache = new Dictionary<int, Client>();
        /// <summary>
        /// Backups are keyed by backup ID alone. Their page IDs carry the owning client's ID in the
        /// second slot, so handlers can fetch the backup name here and the client name from
        /// ClientCache.
        /// </summary>
        private readonly Dictionary<int, Backup> BackupCache = new Dictionary<int, Backup>();
        private readonly Dictionary<int, Alarm> AlarmCache = new Dictionary<int, Alarm>();
        private readonly Dictionary<int, Event> EventCache = new Dictionary<int, Event>();
        /// <summary>
        /// Timer that PluginLoaded sets to tick hourly. ValidateConfiguration turns it on or off to
        /// match the autoClearCache setting.
        /// </summary>
        private readonly Timer regenerateCache = new Timer();

        /// <summary>
        /// Handles commands from the computer-level Commands group. Only the two-digit code at the
        /// front of the ID is used, and the single handled command empties every cache so that
        /// later list pages refill them from the server.
        /// </summary>
        public override void CommandReceived(int commandId)
        {
            Trace("CommandReceived - " + commandId);
            // Returns before any server call when the stored settings fail validation, leaving the
            // caches untouched.
            if (!ValidateConfiguration())
            {
                Trace("Invalid configuration at Page Command");
                return;
            }
            // Connect replaces ServerConnection with a new instance built from the current
            // settings, so each command runs against freshly read host and credentials.
            Connect();

            // Keeps only the first two characters of the decimal ID as the command code. For
            // example, a code of 15 packed with zero placeholders is 150000000, which yields "15"
            // and then 15. The remaining slots are ignored here.
            var cmdid = (CommandID)int.Parse(commandId.ToString().Remove(2));

            // Any exception from the switch is traced and swallowed, so the host sees no failure
            // from a command.
            try
            {
                switch (cmdid)
                {
                    case CommandID.CLEAR_CACHE:
                        {
                            // After the clear, detail pages and page commands for items not listed
                            // again throw KeyNotFoundException until their list page is revisited.
                            ResellerCache.Clear();
                            CustomerCache.Clear();
                            ClientCache.Clear();
                            BackupCache.Clear();
                            AlarmCache.Clear();
                            EventCache.Clear();
                            break;
                        }
                    default:
                        {
                            Trace("Default Command reached with id: " + commandId);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Trace(String.Format("Exception Thrown: {0} - {1}", e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Runs a command chosen on a detail or list page. The ID is unpacked into a two-digit
        /// code, param (the item ID) and secondParam, which is the inverse of
        /// GeneratePageCommandID. Most cases turn param into a name through a cache and pass that
        /// name to the server.
        /// </summary>
        public override void PageCommandReceived(int pageId, int commandId)
        {
            Trace("PageCommandReceived - " + commandId);
            if (!ValidateConfiguration())
            {
                Trace("Invalid configuration at Page Command");
                return;
            }
            Connect();

            // Worked example with the layout code, three-digit second slot, four-digit item slot:
            // 120200007 gives code 12. Remove(0, 5) leaves "0007", so param is 7. Remove(0, 2)
            // leaves "0200007" and Remove(3) keeps "020", so secondParam is 20. The code must
            // print as exactly two digits for these offsets to line up.
            var cmdid = (PageCommandID)int.Parse(commandId.ToString().Remove(2));
            // Everything after the fifth character becomes the item ID, so an item ID longer than
            // four digits still decodes, as long as the packed number fitted in an int.
            var param = int.Parse(commandId.ToString().Remove(0, 5));
            // Only the backup commands use this value, where it holds the owning client's ID. The
            // other commands are packed with the zero placeholder.
            var secondParam = int.Parse(commandId.ToString().Remove(0, 2).Remove(3));

            // Traces the unpacked parts so a misrouted command can be matched against the packed
            // ID in the host's log.
            Trace(String.Format("Command ID: {0} Param: {1} Second Param: {2}", (int)cmdid, param, secondParam));

            try
            {
                switch (cmdid)
                {
                    case PageCommandID.ACTIVATE_RESELLER:
                        {
                            Trace("Activate Reseller Command Hit");
                            // ResellerCache[param] throws KeyNotFoundException if the reseller has
                            // not been listed since the last cache clear. The catch below traces
                            // it and nothing is sent to the server.
                            ServerConnection.ActivateReseller(ResellerCache[param].Name);
                            break;
                        }
                    case PageCommandID.DEACTIVATE_RESELLER:
                        {
                            Trace("Deactivate Reseller Command Hit");
                            ServerConnection.DeActivateReseller(ResellerCache[param].Name);
                            break;
                        }
                    case PageCommandID.DELETE_RESELLER:
                        {
                            Trace("Delete Reseller Command Hit");
                            // ValidateConfiguration has already required this setting to be
                            // exactly "true" or "false", so bool.Parse cannot fail here. The flag
                            // decides whether the server deletes recursively.
                            var recursiveDelete = bool.Parse(GetValueForKey("recursiveDeleteReseller"));
                            ServerConnection.DeleteReseller(ResellerCache[param].Name, recursiveDelete);
                            break;
                        }
                    case PageCommandID.ENABLE_RESELLER_WEBACCESS:
                        {
                            Trace("Enable Reseller WebAccess Command Hit");
                            break;
                        }
                    case PageCommandID.DISABLE_RESELLER_WEBACCESS:
                        {
                            Trace("Disable Reseller WebAccess Command Hit");
                            // The name comes from the cache because the server call is addressed
                            // by reseller name, not by the numeric ID carried in the command.
                            ServerConnection.DisableResellerWebAccess(ResellerCache[param].Name);
                            break;
                        }
                    case PageCommandID.UPDATE_RESELLER_PASSWORD:
                        {
                            Trace("Update Reseller Password Command Hit");
                            break;
                        }
                    case PageCommandID.ACTIVATE_CUSTOMER:
                        {
                            Trace("Activate Customer Command Hit");
                            // Customer commands resolve the name through CustomerCache, which is
                            // filled by the Customer List page reached from a reseller's details.
                            ServerConnection.ActivateCustomer(CustomerCache[param].Name);
                            break;
                        }
                    case PageCommandID.DEACTIVATE_CUSTOMER:
                        {
                            Trace("Deactivate Customer Command Hit");
                            ServerConnection.DeActivateCustomer(CustomerCache[param].Name);
                            break;
                        }
                    case PageCommandID.DELETE_CUSTOMER:
                        {
                            Trace("Delete Customer Command Hit");
                            // Reads the customer-specific flag, so reseller and customer deletes
                            // can be set to recurse differently.
                            var recursiveDelete = bool.Parse(GetValueForKey("recursiveDeleteCustomer"));
                            ServerConnection.DeleteCustomer(CustomerCache[param].Name, recursiveDelete);
                            break;
                        }
                    case PageCommandID.ENABLE_CUSTOMER_WEBACCESS:
                        {
                            Trace("Enable Customer WebAccess Command Hit");
                            break;
                        }
                    case PageCommandID.DISABLE_CUSTOMER_WEBACCESS:
                        {
                            Trace("Disable Customer WebAccess Command Hit");
                            ServerConnection.DisableCustomerWebAccess(CustomerCache[param].Name);
                            break;
                        }
                    case PageCommandID.UPDATE_CUSTOMER_PASSWORD:
                        {
                            Trace("Update Customer Password Command Hit");
                            break;
                        }
                    case PageCommandID.ACTIVATE_CLIENT:
                        {
                            Trace("Activate Client Command Hit");
                            // Client names come from ClientCache, which is filled by the Client
                            // List page reached from a customer's details.
                            ServerConnection.ActivateClient(ClientCache[param].Name);
                            break;
                        }
                    case PageCommandID.DEACTIVATE_CLIENT:
                        {
                            Trace("Deactivate Client Command Hit");
                            ServerConnection.DeActivateClient(ClientCache[param].Name);
                            break;
                        }
                    case PageCommandID.DELETE_CLIENT:
                        {
                            Trace("Delete Client Command Hit");
                            // Client deletion takes only the name; no recursive setting is read.
                            ServerConnection.DeleteClient(ClientCache[param].Name);
                            break;
                        }
                    case PageCommandID.ENABLE_CLIENT_WEBACCESS:
                        {
                            Trace("Enable Client WebAccess Command Hit");
                            break;
                        }
                    case PageCommandID.DISABLE_CLIENT_WEBACCESS:
                        {
                            Trace("Disable Client WebAcess Command Hit");
                            ServerConnection.DisableClientWebAccess(ClientCache[param].Name);
                            break;
                        }
                    case PageCommandID.UPDATE_CLIENT_PASSWORD:
                        {
                            Trace("Update client password Command Hit");
                            break;
                        }
                    case PageCommandID.UPGRADE_CLIENT:
                        {
                            Trace("Upgrade Client Command Hit");
                            // The matching item is only offered on the client details page when
                            // the server reports the client as a trial.
                            ServerConnection.UpgradeToPaidClient(ClientCache[param].Name);
                            break;
                        }
                    case PageCommandID.ACTIVATE_BACKUP:
                        {
                            Trace("Activate Backup Command Hit");
                            // Backup commands need both IDs. param is the backup ID and
                            // secondParam the owning client's ID; each is sent as a string
                            // alongside its cached name. BACKUP_DETAILS packs details.ClientID
                            // into the second slot, so that client must also be in ClientCache.
                            ServerConnection.ActivateBackup(param.ToString(), BackupCache[param].Name, secondParam.ToString(), ClientCache[secondParam].Name);
                            break;
                        }
                    case PageCommandID.DEACTIVATE_BACKUP:
                        {
                            Trace("Deactivate Backup Command Hit");
                            // Same lookups as activation, so both the backup and its client must
                            // still be cached.
                            ServerConnection.DeActivateBackup(param.ToString(), BackupCache[param].Name, secondParam.ToString(), ClientCache[secondParam].Name);
                            break;
                        }
                    case PageCommandID.ACKNOWLEDGE_ALARM:
                        {
                            Trace("Acknowledge Alarm Command Hit");
                            // Alarm commands send the unpacked alarm ID straight to the server
                            // with a fixed note, so they work without any cache entry. For
                            // example, param 7 is sent as "7", not "0007".
                            ServerConnection.AcknowledgeAlarm(param.ToString(), "Acknowledged via PC Monitor");
                            break;
                        }
                    case PageCommandID.ANOTATE_ALARM:
                        {
                            Trace("Clear Anotate Alarm Command Hit");
                            // Sends the decoded ID with a fixed annotation text; no user-entered
                            // text is collected.
                            ServerConnection.AnnotateAlarm(param.ToString(), "Anotated via PC Monitor");
                            break;
                        }
                    case PageCommandID.CLEAR_ALARM:
                        {
                            Trace("Clear Alarm Command Hit");
                            // Same pattern as acknowledge: the server is addressed by the alarm ID
                            // string and a fixed note.
                            ServerConnection.ClearAlarm(param.ToString(), "Cleared via PC Monitor");
                            break;
                        }
                    case PageCommandID.CLEAR_ALL_ALARMS:
                        {
                            Trace("Clear All Alarms Command Hit");
                            // Not tied to one item. The ID carries only the code and zero
                            // placeholders, from the Clear All Alarms item on the alarm list
                            // pages.
                            ServerConnection.ClearAllAlarms("Cleared all alarms via PC Monitor");
                            break;
                        }
                    default:
                        {
                            Trace(String.Format("Default PageCommand reached: {0} with cid: {1}", pageId, commandId));
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Trace(String.Format("Exception Thrown: {0} - {1}", e.Message, e.StackTrace));
            }
        }

        public override Version GetMinimumRequiredAgentVersion()
        {
            return new Version(2, 9, 3);
        }

        /// <summary>
        /// Counts alarms and events newer than the last ones notified, stores the newest IDs so the
        /// next check skips them, and sends one message with a line per enabled severity. It does
        /// nothing while notifications are off, the settings are invalid or the computer is in
        /// maintenance mode.
        /// </summary>
        public override void PluginDataCheck()
        {
            // CanSendNotifications is tested first, so when notifications are off the
            // short-circuit skips even the settings reads inside ValidateConfiguration.
            if (!CanSendNotifications || !ValidateConfiguration())
                return;

            // Maintenance mode returns before Connect and before the stored IDs are touched, so
            // alarms raised meanwhile are still counted on the first check after it ends.
            if (GetComputerInfo().InMaintenanceMode)
            {
                return;
            }
            Connect();
            // Each notify setting becomes 1 or 0 because the fetch calls take severity filters as
            // ints. The same ints later decide which lines go into the message.
            int notifyCriticalAlarm = GetValueForKey("notifyCriticalAlarm") == "true" ? 1 : 0;
            int notifyMajorAlarm = GetValueForKey("notifyMajorAlarm") == "true" ? 1 : 0;
            int notifyMinorAlarm = GetValueForKey("notifyMinorAlarm") == "true" ? 1 : 0;
            int notifyWarningAlarm = GetValueForKey("notifyWarningAlarm") == "true" ? 1 : 0;
            int notifyCriticalEvent = GetValueForKey("notifyCriticalEvent") == "true" ? 1 : 0;
            int notifyMajorEvent = GetValueForKey("notifyMajorEvent") == "true" ? 1 : 0;
            int notifyMinorEvent = GetValueForKey("notifyMinorEvent") == "true" ? 1 : 0;
            int notifyWarningEvent = GetValueForKey("notifyWarningEvent") == "true" ? 1 : 0;
            int notifyInformationEvent = GetValueForKey("notifyInformationEvent") == "true" ? 1 : 0;

            // Examines the window from 0 to 100, using the same start/end argument pattern as the
            // paged lists. Only this first window is looked at on each check.
            var alarms = ServerConnection.GetLatestAlarms(0, 100, notifyCriticalAlarm, notifyMajorAlarm, notifyMinorAlarm, notifyWarningAlarm);
            var events = ServerConnection.GetLatestEvents(0, 100, notifyCriticalEvent, notifyMajorEvent, notifyMinorEvent, notifyWarningEvent, notifyInformationEvent);

            // The branches below show that cA, mA, miA and wA count Critical, Major, Minor and
            // Warning alarms. The E counters do the same for events, plus iE for Information.
            int cA = 0, mA = 0, miA = 0, wA = 0;
            int cE = 0, mE = 0, miE = 0, wE = 0, iE = 0;

            // Stored as strings in the plugin settings. Null or empty means no check has stored an
            // ID yet, and that case takes the first-run branches that count the whole fetched
            // window.
            var lastAlarmIDRaw = GetValueForKey("lastAlarmID");
            var lastEventIDRaw = GetValueForKey("lastEventID");

            // Incremental path: only alarms with IDs above the stored one are counted.
            if (lastAlarmIDRaw != String.Empty && lastAlarmIDRaw != null)
            {
                string newestAlarmID = "0";
                foreach (var alarm in alarms)
                {
                    // Stops at the first alarm whose ID is not above the stored one, so it counts
                    // only the leading run of newer alarms and depends on the server returning
                    // newest first. With stored 40 and fetched IDs 45, 43, 40, 38, it counts 45
                    // and 43 and ends at 40. A non-numeric ID makes int.Parse throw out of the
                    // check.
                    if (int.Parse(alarm.ID) <= int.Parse(lastAlarmIDRaw))
                    {
                        break;
                    }
                    if (alarm.Severity == "Critical")
                    {
                        cA++;
                    }
                    else if (alarm.Severity == "Major")
                    {
                        mA++;
                    }
                    else if (alarm.Severity == "Minor")
                    {
                        miA++;
                    }
                    else if (alarm.Severity == "Warning")
                    {
                        wA++;
                    }
                    else
                    {
                        // Unrecognised severities are traced and not counted, but their IDs still
                        // take part in the newest-ID tracking below.
                        Trace("Unkown alarm severity: " + alarm.Severity);
                    }
                    // IDs are strings, so they are compared as parsed ints. The tracker starts at
                    // "0", so any positive ID replaces it; with 45 then 43 it ends at "45".
                    if (int.Parse(newestAlarmID) < int.Parse(alarm.ID))
                    {
                        newestAlarmID = alarm.ID;
                    }
                }
                // The ID is saved only when something was counted. If every newer alarm had an
                // unknown severity, the stored ID stays where it was and those alarms are seen
                // again on the next check.
                if (alarms.Count > 0 && newestAlarmID != "0" && (cA > 0 || mA > 0 || miA > 0 || wA > 0))
                {
                    SetValueForKey("lastAlarmID", newestAlarmID);
                }
            }
            else
            {

                // First-run path: counts every fetched alarm regardless of order and records the
                // highest ID as the starting point for later checks.
                string lastAlarmID = "0";
                foreach (var alarm in alarms)
                {
                    if (alarm.Severity == "Critical")
                    {
                        cA++;
                    }
                    else if (alarm.Severity == "Major")
                    {
                        mA++;
                    }
                    else if (alarm.Severity == "Minor")
                    {
                        miA++;
                    }
                    else if (alarm.Severity == "Warning")
                    {
                        wA++;
                    }
                    else
                    {
                        Trace("Unkown alarm severity: " + alarm.Severity);
                    }
                    // Same numeric max as the incremental path, so fetched IDs 12, 30, 7 store
                    // "30".
                    if (int.Parse(lastAlarmID) < int.Parse(alarm.ID))
                    {
                        lastAlarmID = alarm.ID;
                    }
                }
                // Same save rule as the incremental path: nothing is stored unless at least one
                // known severity was counted.
                if (alarms.Count > 0 && lastAlarmID != "0")
                {
                    if (cA > 0 || mA > 0 || miA > 0 || wA > 0)
                    {
                        SetValueForKey("lastAlarmID", lastAlarmID);
                    }
                }
            }

            // Incremental path for events.
            if (lastEventIDRaw != String.Empty && lastEventIDRaw != null)
            {
                string newestEventID = "0";
                foreach (var _event in events)
                {
                    // Unlike the alarm loop, this one filters each event by ID instead of
                    // stopping, so it counts every newer event wherever it sits in the window.
                    // With stored 40 and fetched 38, 45, 43 it counts 45 and 43.
                    if (int.Parse(_event.ID) > int.Parse(lastEventIDRaw))
                    {
                        if (_event.Severity == "Critical")
                        {
                            cE++;
                        }
                        else if (_event.Severity == "Major")
                        {
                            mE++;
                        }
                        else if (_event.Severity == "Minor")
                        {
                            miE++;
                        }
                        else if (_event.Severity == "Warning")
                        {
                            wE++;
                        }
                        else if (_event.Severity == "Information")
                        {
                            iE++;
                        }
                        else
                        {
                            Trace("Unkown event severity: " + _event.Severity);
                        }
                        // Tracks the highest newer ID, which becomes the stored point for the next
                        // check.
                        if (int.Parse(newestEventID) < int.Parse(_event.ID))
                        {
                            newestEventID = _event.ID;
                        }
                    }
                }
                // Same rule as for alarms: the newest event ID is written only when at least one
                // event of a known severity was counted.
                if (events.Count > 0 && newestEventID != "0" && (cE > 0 || mE > 0 || miE > 0 || wE > 0 || iE > 0))
                {
                    SetValueForKey("lastEventID", newestEventID);
                }
            }
            else
            {

                // First-run path for events: counts the whole window, including Information
                // events, and records the highest ID.
                string lastEventID = "0";
                foreach (var _event in events)
                {
                    if (_event.Severity == "Critical")
                    {
                        cE++;
                    }
                    else if (_event.Severity == "Major")
                    {
                        mE++;
                    }
                    else if (_event.Severity == "Minor")
                    {
                        miE++;
                    }
                    else if (_event.Severity == "Warning")
                    {
                        wE++;
                    }
                    else if (_event.Severity == "Information")
                    {
                        iE++;
                    }
                    else
                    {
                        Trace("Unkown event severity: " + _event.Severity);
                    }
                    // Numeric max over all fetched events, matching the alarm first-run loop.
                    if (int.Parse(lastEventID) < int.Parse(_event.ID))
                    {
                        lastEventID = _event.ID;
                    }
                }
                if (events.Count > 0 && lastEventID != "0")
                {
                    if (cE > 0 || mE > 0 || miE > 0 || wE > 0 || iE > 0)
                    {
                        SetValueForKey("lastEventID", lastEventID);
                    }
                }
            }

            // Returns quietly when nothing new was counted in any severity, which also covers a
            // first run against an empty window. In that case no message is sent and no ID is
            // stored.
            if (cA == 0 && cE == 0 &&
                mA == 0 && mE == 0 &&
                miA == 0 && miE == 0 &&
                wA == 0 && wE == 0 &&
                iE == 0)
            {
                Trace("No events / alarms to notify");
                return;
            }

            // Adds a line only where the count is positive and the matching notify flag is 1. For
            // example, cA = 2 and iE = 5 with both flags on give the lines "You have:", "Critical
            // Alarms: 2" and "Information Events: 5".
            string message = "You have:\n";

            if (cA > 0 && notifyCriticalAlarm == 1)
                message += String.Format("Critical Alarms: {0}\n", cA);
            if (mA > 0 && notifyMajorAlarm == 1)
                message += String.Format("Major Alarms: {0}\n", mA);
            if (miA > 0 && notifyMinorAlarm == 1)
                message += String.Format("Minor Alarms: {0}\n", miA);
            if (wA > 0 && notifyWarningAlarm == 1)
                message += String.Format("Warning Alarms: {0}\n", wA);
            if (cE > 0 && notifyCriticalEvent == 1)
                message += String.Format("Critical Events: {0}\n", cE);
            if (mE > 0 && notifyMajorEvent == 1)
                message += String.Format("Major Events: {0}\n", mE);
            if (miE > 0 && notifyMinorEvent == 1)
                message += String.Format("Minor Events: {0}\n", miE);
            if (wE > 0 && notifyWarningEvent == 1)
                message += String.Format("Warning Events: {0}\n", wE);
            if (iE > 0 && notifyInformationEvent == 1)
                message += String.Format("Information Events: {0}\n", iE);

            // One notification per check goes to every device at medium priority, whatever the
            // counted severities.
            SendNotificationToAllDevices(message, NotificationPriority.MEDIUM);
        }

        public override Form GetConfigurationForm()
        {
            return new Configuration(this);
        }

        /// <summary>
        /// Integer-divides by 4096 and then appends the gigabytes label, so 8192 becomes "2
        /// gigabytes" and 4095 becomes "0 gigabytes".
        /// </summary>
        private static string ConvertBytes(long bytes)
        {
            return String.Format("{0} gigabytes", bytes / 4096);
        }

        /// <summary>
        /// Integer division by 1073741824 (2^30) truncates toward zero. 1610612736 shows as "1
        /// gigabytes", and any value under 2^30 shows as "0 gigabytes".
        /// </summary>
        private static string ConvertOther(long bytes)
        {
            return String.Format("{0} gigabytes", bytes / 1073741824L);
        }

        /// <summary>
        /// Packs a command code, a three-digit second parameter and a four-digit item ID into one
        /// int. Short values are left-padded with zeros; longer values are kept whole. The format
        /// string places argument 2 (secondParam) before argument 1 (itemID), matching the slicing
        /// in the handlers.
        /// </summary>
        private static int GenerateCommandID(CommandID cid, string itemID, string secondParam)
        {
            // Left-pads the item ID to four digits, so "7" becomes "0007". The loop does nothing
            // for IDs that are already four digits or longer.
            while (itemID.Length < 4)
            {
                itemID = itemID.Insert(0, "0");
            }
            // Left-pads the second parameter to three digits, so "20" becomes "020".
            while (secondParam.Length < 3)
            {
                secondParam = secondParam.Insert(0, "0");
            }
            // Worked example: code 12, itemID "7" and secondParam "20" give "12" + "020" + "0007"
            // = 120200007. A packed string beyond int range makes int.Parse throw
            // OverflowException, and a non-digit ID makes it throw FormatException.
            return int.Parse(String.Format("{0}{2}{1}", (int)cid, itemID, secondParam));
        }

        /// <summary>
        /// Same packing as GenerateCommandID, for command items on pages; PageCommandReceived
        /// unpacks it.
        /// </summary>
        private static int GeneratePageCommandID(PageCommandID cid, string itemID, string secondParam)
        {
            while (itemID.Length < 4)
            {
                itemID = itemID.Insert(0, "0");
            }
            while (secondParam.Length < 3)
            {
                secondParam = secondParam.Insert(0, "0");
            }
            return int.Parse(String.Format("{0}{2}{1}", (int)cid, itemID, secondParam));
        }

        /// <summary>
        /// Same packing for page IDs, unpacked in GetPageDetails. A packed ID only decodes
        /// correctly when the second parameter has at most three digits. A value of 1000 or more is
        /// not padded down, so it pushes the item ID one place right and the decoder reads shifted
        /// slots; paging offsets and client IDs carried here therefore need to stay below 1000.
        /// </summary>
        private static int GeneratePageID(PageID pid, string itemID, string secondParam)
        {
            while (itemID.Length < 4)
            {
                itemID = itemID.Insert(0, "0");
            }
            while (secondParam.Length < 3)
            {
                secondParam = secondParam.Insert(0, "0");
            }
            return int.Parse(String.Format("{0}{2}{1}", (int)pid, itemID, secondParam));
        }

        /// <summary>
        /// Builds the root view shown for the computer: three list pages and the Clear Cache
        /// command. Each is addressed with zero placeholders, so the list pages open at offset 0.
        /// </summary>
        public override Groups GetAdditionalComputerDetails()
        {
            // On invalid settings this returns a single untitled group with one error row instead
            // of the page links.
            if (!ValidateConfiguration())
            {
                Groups _groups = new Groups();
                Group _group = new Group();
                _group.Items.Add(new SimpleItem("Invalid Configuration", "Error"));
                _groups.Add(_group);
                return _groups;
            }
            Connect();
            var groups = new Groups();

            // These entries are the only starting points into the page tree. Customers, clients
            // and backups are reached by drilling down from the reseller list, which is also what
            // fills the caches they need.
            var pageGroup = new Group("StoreGrid Server");
            pageGroup.Items.Add(new PageItem(GeneratePageID(PageID.LIST_RESELLERS, EMPTY_ITEMID, EMPTY_SECONDPARAM), "Reseller List"));
            pageGroup.Items.Add(new PageItem(GeneratePageID(PageID.LIST_ALARMS, EMPTY_ITEMID, EMPTY_SECONDPARAM), "Alarm List"));
            pageGroup.Items.Add(new PageItem(GeneratePageID(PageID.LIST_EVENTS, EMPTY_ITEMID, EMPTY_SECONDPARAM), "Event List"));

            var commandGroup = new Group("Commands");
            // Uses the plain command packer, so this item is routed to CommandReceived rather than
            // PageCommandReceived.
            commandGroup.Items.Add(new CommandItem(GenerateCommandID(CommandID.CLEAR_CACHE, EMPTY_ITEMID, EMPTY_SECONDPARAM), "Clear Cache"));

            groups.Add(pageGroup);
            groups.Add(commandGroup);

            return groups;
        }

        /// <summary>
        /// Renders a page from its packed ID. List pages fetch ten items starting at offset
        /// secondParam, cache them and link each row to its detail page. Detail pages read a cached
        /// name, fetch live details and add navigation and command items. Any failure inside the
        /// switch, including a cache miss, adds an error group instead of throwing.
        /// </summary>
        public override Groups GetPageDetails(int pageId)
        {
            if (!ValidateConfiguration())
            {
                Groups _groups = new Groups();
                Group _group = new Group();
                _group.Items.Add(new SimpleItem("Invalid Configuration", "Error"));
                _groups.Add(_group);
                return _groups;
            }
            Connect();
            // Same unpacking as PageCommandReceived: a two-digit page code, then the three-digit
            // second slot, then the item ID from the sixth character on.
            var pid = (PageID)int.Parse(pageId.ToString().Remove(2));
            var param = int.Parse(pageId.ToString().Remove(0, 5));
            var secondParam = int.Parse(pageId.ToString().Remove(0, 2).Remove(3));
            Trace(String.Format("PID: {0} Param: {1} secondParam: {2} PageID: {3}", pid, param, secondParam, pageId));
            // Groups added before an exception are kept; the catch only appends an error group
            // after them.
            var groups = new Groups();
            try
            {
                switch (pid)
                {
                    case PageID.LIST_RESELLERS:
                        {
                            Trace("List Resellers Page Hit");
                            // secondParam serves as the start offset here. The first page asks for
                            // (0, 10) and the next for (10, 20).
                            var resellers = ServerConnection.GetResellerList(secondParam, secondParam + 10);
                            var group = new Group("Reseller List:");
                            foreach (var reseller in resellers)
                            {
                                // Each row links to the reseller's detail page with the reseller
                                // ID in the item slot. The object is cached below so that page and
                                // its commands can name the reseller to the server.
                                PageItem item = new PageItem(GeneratePageID(PageID.RESELLER_DETAILS, reseller.ID, EMPTY_SECONDPARAM), reseller.Name);
                                // An existing entry is kept, so a later listing with different
                                // data for the same ID does not replace the cached object until
                                // the caches are cleared.
                                if (!ResellerCache.ContainsKey(int.Parse(reseller.ID)))
                                {
                                    ResellerCache[int.Parse(reseller.ID)] = reseller;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            // A full page of ten may have more after it, so the link reuses this
                            // page code with offset + 10 in the second slot. When the total is an
                            // exact multiple of ten, the last link opens an empty list.
                            if (resellers.Count == 10)
                            {
                                var actions = new Group("Actions:");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_RESELLERS, EMPTY_ITEMID, nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_CUSTOMERS:
                        {
                            Trace("List Customers Page Hit");
                            // param is the reseller ID packed by the Customer List link on the
                            // reseller's details page, and that reseller must still be cached.
                            var customers = ServerConnection.GetCustomerList(secondParam, secondParam + 10, ResellerCache[param].Name);
                            var group = new Group("Customer List");
                            foreach (var customer in customers)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.CUSTOMER_DETAILS, customer.ID, EMPTY_SECONDPARAM), customer.Name);
                                if (!CustomerCache.ContainsKey(int.Parse(customer.ID)))
                                {
                                    CustomerCache[int.Parse(customer.ID)] = customer;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (customers.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                // Carries the reseller ID forward in the item slot so the next
                                // page can look the reseller up again; only the offset changes.
                                var action = new PageItem(GeneratePageID(PageID.LIST_CUSTOMERS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_CLIENTS:
                        {
                            Trace("List Clients Page Hit");
                            // param is the customer ID from the customer's details page, used to
                            // look up the customer name the server expects.
                            var clients = ServerConnection.GetClientList(secondParam, secondParam + 10, CustomerCache[param].Name);
                            var group = new Group("Client List");
                            foreach (var client in clients)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.CLIENT_DETAILS, client.ID, EMPTY_SECONDPARAM), client.Name);
                                if (!ClientCache.ContainsKey(int.Parse(client.ID)))
                                {
                                    ClientCache[int.Parse(client.ID)] = client;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (clients.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_CLIENTS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_BACKUPS:
                        {
                            Trace("List Backups Page Hit");
                            // param is the client ID; its cached name scopes the backup list on
                            // the server.
                            var backups = ServerConnection.GetBackupList(secondParam, secondParam + 10, ClientCache[param].Name);
                            var group = new Group("Backup List");
                            foreach (var backup in backups)
                            {
                                // Backup rows pack the client ID (param) into the second slot,
                                // because the details page and the backup commands need both the
                                // client and the backup names.
                                PageItem item = new PageItem(GeneratePageID(PageID.BACKUP_DETAILS, backup.ID, param.ToString()), backup.Name);
                                if (!BackupCache.ContainsKey(int.Parse(backup.ID)))
                                {
                                    BackupCache[int.Parse(backup.ID)] = backup;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (backups.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_BACKUPS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_ALARMS:
                        {
                            Trace("List Alarms Page Hit");
                            // Uses the display settings, not the notify settings, so what the list
                            // shows can differ from what triggers notifications. Each becomes 1 or
                            // 0 for the server call.
                            int critical = GetValueForKey("displayCriticalAlarm") == "true" ? 1 : 0;
                            int major = GetValueForKey("displayMajorAlarm") == "true" ? 1 : 0;
                            int minor = GetValueForKey("displayMinorAlarm") == "true" ? 1 : 0;
                            int warning = GetValueForKey("displayWarningAlarm") == "true" ? 1 : 0;
                            var alarms = ServerConnection.GetLatestAlarms(secondParam, secondParam + 10, critical, major, minor, warning);
                            var group = new Group("Alarm List");
                            foreach (var alarm in alarms)
                            {
                                // Alarm rows are labelled with the processed job and pass the
                                // severity as a third argument. Each links to alarm details by
                                // alarm ID.
                                PageItem item = new PageItem(GeneratePageID(PageID.ALARM_DETAILS, alarm.ID, EMPTY_SECONDPARAM), alarm.ProcessedJob, alarm.Severity);
                                if (!AlarmCache.ContainsKey(int.Parse(alarm.ID)))
                                {
                                    AlarmCache[int.Parse(alarm.ID)] = alarm;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (alarms.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_ALARMS, EMPTY_ITEMID, nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            // The Clear All Alarms command is appended to every page of the alarm
                            // list, not only the first.
                            var commands = new Group("Commands");
                            commands.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.CLEAR_ALL_ALARMS, EMPTY_ITEMID, EMPTY_SECONDPARAM), "Clear All Alarms"));
                            groups.Add(commands);
                            break;
                        }
                    case PageID.LIST_EVENTS:
                        {
                            Trace("List Events Page Hit");
                            int critical = GetValueForKey("displayCriticalEvent") == "true" ? 1 : 0;
                            int major = GetValueForKey("displayMajorEvent") == "true" ? 1 : 0;
                            int minor = GetValueForKey("displayMinorEvent") == "true" ? 1 : 0;
                            int warning = GetValueForKey("displayWarningEvent") == "true" ? 1 : 0;
                            int information = GetValueForKey("displayInformationEvent") == "true" ? 1 : 0;
                            // The event list takes five severity filters, one more than alarms, to
                            // include Information.
                            var events = ServerConnection.GetLatestEvents(secondParam, secondParam + 10, critical, major, minor, warning, information);
                            var group = new Group("Event List");
                            foreach (var _event in events)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.EVENT_DETAILS, _event.ID, EMPTY_SECONDPARAM), _event.ProcessedJob, _event.Severity);
                                if (!EventCache.ContainsKey(int.Parse(_event.ID)))
                                {
                                    EventCache[int.Parse(_event.ID)] = _event;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            // Paging works as in the alarm list, but no command group is added to
                            // event pages.
                            if (events.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_EVENTS, EMPTY_ITEMID, nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_RESELLER_ALARMS:
                        {
                            Trace("List Reseller's alarms Page Hit");
                            int critical = GetValueForKey("displayCriticalAlarm") == "true" ? 1 : 0;
                            int major = GetValueForKey("displayMajorAlarm") == "true" ? 1 : 0;
                            int minor = GetValueForKey("displayMinorAlarm") == "true" ? 1 : 0;
                            int warning = GetValueForKey("displayWarningAlarm") == "true" ? 1 : 0;
                            // Scoped by the reseller's cached name; rows link to the same alarm
                            // details page as the global list and go into the same AlarmCache.
                            var alarms = ServerConnection.GetResellerAlarms(secondParam, secondParam + 10, critical, major, minor, warning, ResellerCache[param].Name);
                            var group = new Group("Reseller Alarm List");
                            foreach (var alarm in alarms)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.ALARM_DETAILS, alarm.ID, EMPTY_SECONDPARAM), alarm.ProcessedJob, alarm.Severity);
                                if (!AlarmCache.ContainsKey(int.Parse(alarm.ID)))
                                {
                                    AlarmCache[int.Parse(alarm.ID)] = alarm;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (alarms.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_RESELLER_ALARMS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_CUSTOMER_ALARMS:
                        {
                            Trace("List Customer's Alarms Page Hit");
                            int critical = GetValueForKey("displayCriticalAlarm") == "true" ? 1 : 0;
                            int major = GetValueForKey("displayMajorAlarm") == "true" ? 1 : 0;
                            int minor = GetValueForKey("displayMinorAlarm") == "true" ? 1 : 0;
                            int warning = GetValueForKey("displayWarningAlarm") == "true" ? 1 : 0;
                            // Same as the reseller alarm page, scoped by the cached customer name
                            // and linked from customer details.
                            var alarms = ServerConnection.GetCustomerAlarms(secondParam, secondParam + 10, critical, major, minor, warning, CustomerCache[param].Name);
                            var group = new Group("Customer Alarm List");
                            foreach (var alarm in alarms)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.ALARM_DETAILS, alarm.ID, EMPTY_SECONDPARAM), alarm.ProcessedJob, alarm.Severity);
                                if (!AlarmCache.ContainsKey(int.Parse(alarm.ID)))
                                {
                                    AlarmCache[int.Parse(alarm.ID)] = alarm;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (alarms.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_CUSTOMER_ALARMS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.LIST_CLIENT_ALARMS:
                        {
                            Trace("List Client's Alarms Page Hit");
                            int critical = GetValueForKey("displayCriticalAlarm") == "true" ? 1 : 0;
                            int major = GetValueForKey("displayMajorAlarm") == "true" ? 1 : 0;
                            int minor = GetValueForKey("displayMinorAlarm") == "true" ? 1 : 0;
                            int warning = GetValueForKey("displayWarningAlarm") == "true" ? 1 : 0;
                            // Scoped by the cached client name. param stays in the item slot of
                            // the paging link, so each page resolves the client again.
                            var alarms = ServerConnection.GetClientAlarms(secondParam, secondParam + 10, critical, major, minor, warning, ClientCache[param].Name);
                            var group = new Group("Client Alarm List");
                            foreach (var alarm in alarms)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.ALARM_DETAILS, alarm.ID, EMPTY_SECONDPARAM), alarm.ProcessedJob, alarm.Severity);
                                if (!AlarmCache.ContainsKey(int.Parse(alarm.ID)))
                                {
                                    AlarmCache[int.Parse(alarm.ID)] = alarm;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (alarms.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_CLIENT_ALARMS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;

                        }
                    case PageID.LIST_ALARM_EVENTS:
                        {
                            Trace("List Alarm Events Page Hit");
                            // param is the alarm ID taken directly from the ALARM_DETAILS link, so
                            // this page needs no cache entry.
                            var events = ServerConnection.GetEventsForAlarm(secondParam, secondParam + 10, param);
                            var group = new Group("Alarm's Event List");
                            foreach (var _event in events)
                            {
                                PageItem item = new PageItem(GeneratePageID(PageID.EVENT_DETAILS, _event.ID, EMPTY_SECONDPARAM), _event.ProcessedJob, _event.Severity);
                                if (!EventCache.ContainsKey(int.Parse(_event.ID)))
                                {
                                    EventCache[int.Parse(_event.ID)] = _event;
                                }
                                group.Items.Add(item);
                            }
                            groups.Add(group);
                            if (events.Count == 10)
                            {
                                var actions = new Group("Actions");
                                var nextIndex = secondParam + 10;
                                var action = new PageItem(GeneratePageID(PageID.LIST_ALARM_EVENTS, param.ToString(), nextIndex.ToString()), "Show more items");
                                actions.Items.Add(action);
                                groups.Add(actions);
                            }
                            break;
                        }
                    case PageID.RESELLER_DETAILS:
                        {
                            Trace("Reseller Details Page Hit");
                            // Fetches live details by the cached name. Empty contact fields are
                            // left out, while the space figures are always shown through
                            // ConvertOther.
                            var details = ServerConnection.GetResellerDetails(ResellerCache[param].Name);
                            var group = new Group("Reseller Details");
                            if (details.Address != string.Empty) group.Items.Add(new SimpleItem("Address:", details.Address));
                            if (details.City != string.Empty) group.Items.Add(new SimpleItem("City:", details.City));
                            if (details.Email != string.Empty) group.Items.Add(new SimpleItem("Email:", details.Email));
                            if (details.Fax != string.Empty) group.Items.Add(new SimpleItem("Fax:", details.Fax));
                            if (details.Phone != string.Empty) group.Items.Add(new SimpleItem("Phone:", details.Phone));
                            group.Items.Add(new SimpleItem("Backup Space Allotted:", ConvertOther(details.BackupSpaceAllotted)));
                            group.Items.Add(new SimpleItem("Backup Space Used:", ConvertOther(details.BackupSpaceUsed)));

                            var actions = new Group("Commands");
                            // details.ID, the ID returned by the server, is what gets packed into
                            // the child links and commands, not the param that opened this page.
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_CUSTOMERS, details.ID, EMPTY_SECONDPARAM), "Customer List"));
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_RESELLER_ALARMS, details.ID, EMPTY_SECONDPARAM), "Reseller Alarms"));
                            // A status of 0 offers the activate command; any other value offers
                            // the deactivate command, labelled Disable.
                            if (details.Status == 0)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.ACTIVATE_RESELLER, details.ID, EMPTY_SECONDPARAM), "Activate Reseller"));
                            }
                            else
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DEACTIVATE_RESELLER, details.ID, EMPTY_SECONDPARAM), "Disable Reseller"));
                            }
                            actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DELETE_RESELLER, details.ID, EMPTY_SECONDPARAM), "Delete Reseller"));
                            // The web-access command is only added while web access is on; nothing
                            // is added when it is off.
                            if (details.WebAccess)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DISABLE_RESELLER_WEBACCESS, details.ID, EMPTY_SECONDPARAM), "Disable Reseller Web Access"));
                            }
                            groups.Add(group);
                            groups.Add(actions);
                            break;
                        }
                    case PageID.CUSTOMER_DETAILS:
                        {
                            Trace("Customer Details Page Hit");
                            // Same layout as the reseller details, resolved through CustomerCache;
                            // it links on to the customer's clients and alarms.
                            var details = ServerConnection.GetCustomerDetails(CustomerCache[param].Name);
                            var group = new Group("Customer Details");
                            if (details.Address != String.Empty) group.Items.Add(new SimpleItem("Address: ", details.Address));
                            if (details.City != String.Empty) group.Items.Add(new SimpleItem("City: ", details.City));
                            if (details.Email != String.Empty) group.Items.Add(new SimpleItem("Email: ", details.Email));
                            if (details.Fax != String.Empty) group.Items.Add(new SimpleItem("Fax: ", details.Fax));
                            if (details.Phone != String.Empty) group.Items.Add(new SimpleItem("Phone: ", details.Phone));
                            group.Items.Add(new SimpleItem("Backup Space Alloted: ", ConvertOther(details.BackupSpaceAllotted)));
                            group.Items.Add(new SimpleItem("Backup Space Used: ", ConvertOther(details.BackupSpaceUsed)));

                            var actions = new Group("Commands");
                            // These links pack the customer ID, which LIST_CLIENTS and
                            // LIST_CUSTOMER_ALARMS look up in CustomerCache.
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_CLIENTS, details.ID, EMPTY_SECONDPARAM), "Client List"));
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_CUSTOMER_ALARMS, details.ID, EMPTY_SECONDPARAM), "Customer Alarms"));
                            if (details.Status == 0)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.ACTIVATE_CUSTOMER, details.ID, EMPTY_SECONDPARAM), "Activate Customer"));
                            }
                            else
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DEACTIVATE_CUSTOMER, details.ID, EMPTY_SECONDPARAM), "Disable Customer"));
                            }
                            actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DELETE_CUSTOMER, details.ID, EMPTY_SECONDPARAM), "Delete Customer"));
                            if (details.WebAccess)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DISABLE_CUSTOMER_WEBACCESS, details.ID, EMPTY_SECONDPARAM), "Disable Customer Web Access"));
                            }
                            groups.Add(group);
                            groups.Add(actions);
                            break;
                        }
                    case PageID.CLIENT_DETAILS:
                        {
                            Trace("Client Details Page Hit");
                            var details = ServerConnection.GetClientDetails(ClientCache[param].Name);
                            var group = new Group("Client Details");
                            if (details.Address != String.Empty) group.Items.Add(new SimpleItem("Address: ", details.Address));
                            if (details.City != String.Empty) group.Items.Add(new SimpleItem("City: ", details.City));
                            if (details.Email != String.Empty) group.Items.Add(new SimpleItem("Email: ", details.Email));
                            if (details.Fax != String.Empty) group.Items.Add(new SimpleItem("Fax: ", details.Fax));
                            if (details.Phone != String.Empty) group.Items.Add(new SimpleItem("Phone: ", details.Phone));
                            group.Items.Add(new SimpleItem("Backup Space Alloted: ", ConvertOther(details.BackupSpaceAllotted)));
                            group.Items.Add(new SimpleItem("Backup Space Used: ", ConvertOther(details.BackupSpaceUsed)));

                            var actions = new Group("Commands");
                            // These links pack the client ID, which LIST_BACKUPS and
                            // LIST_CLIENT_ALARMS look up in ClientCache.
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_BACKUPS, details.ID, EMPTY_SECONDPARAM), "Backup List"));
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_CLIENT_ALARMS, details.ID, EMPTY_SECONDPARAM), "Client Alarms"));
                            if (details.Status == 0)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.ACTIVATE_CLIENT, details.ID, EMPTY_SECONDPARAM), "Activate Client"));
                            }
                            else
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DEACTIVATE_CLIENT, details.ID, EMPTY_SECONDPARAM), "Disable Client"));
                            }
                            actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DELETE_CLIENT, details.ID, EMPTY_SECONDPARAM), "Delete Client"));
                            if (details.WebAccess)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DISABLE_CLIENT_WEBACCESS, details.ID, EMPTY_SECONDPARAM), "Disable Client Web Access"));
                            }
                            // The upgrade command appears only for trial clients.
                            if (details.Trial)
                            {
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.UPGRADE_CLIENT, details.ID, EMPTY_SECONDPARAM), "Upgrade Client"));
                            }
                            groups.Add(group);
                            groups.Add(actions);
                            break;
                        }
                    case PageID.BACKUP_DETAILS:
                        {
                            Trace("Backup Details Page Hit");
                            // secondParam is the client ID and param the backup ID, as packed by
                            // the backup list rows. Both must still be cached or the catch shows
                            // an error row.
                            var details = ServerConnection.GetBackupDetails(ClientCache[secondParam].Name, BackupCache[param].Name);
                            var group = new Group("Backup Details");
                            // Only the location is optional. The counts, sizes and times are
                            // always shown, with sizes converted through ConvertOther.
                            if (details.Location != String.Empty) group.Items.Add(new SimpleItem("Location: ", details.Location));
                            group.Items.Add(new SimpleItem("Full Backups: ", details.FullBackupCount.ToString()));
                            group.Items.Add(new SimpleItem("Incremental Backups: ", details.IncrementalBackupCount.ToString()));
                            group.Items.Add(new SimpleItem("Protected Files: ", details.ProtectedFilesCount.ToString()));
                            group.Items.Add(new SimpleItem("Skipped Files: ", details.SkippedFilesCount.ToString()));
                            group.Items.Add(new SimpleItem("Disk Space Used: ", ConvertOther(details.SpaceUsed)));
                            group.Items.Add(new SimpleItem("Bandwidth Used: ", ConvertOther(details.BandwidthUsed)));
                            group.Items.Add(new SimpleItem("Start Time: ", details.BackupStartTime.ToString()));
                            group.Items.Add(new SimpleItem("End Time: ", details.BackupEndTime.ToString()));
                            group.Items.Add(new SimpleItem("Last Connected Time: ", details.LastConnectedTime.ToString()));
                            var actions = new Group("Commands");
                            // Status 0 is shown as Disabled with an activate command, and any
                            // other value as Enabled with a disable command. Both commands pack
                            // the backup ID and details.ClientID so the command handler can find
                            // both names.
                            if (details.Status == 0)
                            {
                                group.Items.Add(new SimpleItem("Status: ", "Disabled"));
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.ACTIVATE_BACKUP, details.ID, details.ClientID.ToString()), "Activate Backup"));
                            }
                            else
                            {
                                group.Items.Add(new SimpleItem("Status: ", "Enabled"));
                                actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.DEACTIVATE_BACKUP, details.ID, details.ClientID.ToString()), "Disable Backup"));
                            }
                            groups.Add(group);
                            groups.Add(actions);
                            break;
                        }
                    case PageID.ALARM_DETAILS:
                        {
                            Trace("Alarm Details Page Hit");
                            // Alarm details are fetched by the decoded ID string, independently of
                            // AlarmCache.
                            var details = ServerConnection.GetAlarmDetails(param.ToString());
                            var group = new Group("Alarm Details");
                            // Text fields that are exactly empty are omitted; the times,
                            // occurrence count and status are always listed.
                            if (details.Message != String.Empty) group.Items.Add(new SimpleItem("Message: ", details.Message));
                            if (details.Module != string.Empty) group.Items.Add(new SimpleItem("Module: ", details.Module));
                            if (details.ProcessedJob != string.Empty) group.Items.Add(new SimpleItem("Processed Job: ", details.ProcessedJob));
                            if (details.Responsible != string.Empty) group.Items.Add(new SimpleItem("Responsible: ", details.Responsible));
                            if (details.Severity != string.Empty) group.Items.Add(new SimpleItem("Severity: ", details.Severity));
                            if (details.Source != string.Empty) group.Items.Add(new SimpleItem("Source: ", details.Source));
                            group.Items.Add(new SimpleItem("Updated Time: ", details.UpdatedTime.ToString()));
                            group.Items.Add(new SimpleItem("Raised Time: ", details.RaisedTime.ToString()));
                            group.Items.Add(new SimpleItem("Occurrences: ", details.Occurrences.ToString()));
                            group.Items.Add(new SimpleItem("Status: ", details.Status.ToString()));
                            var actions = new Group("Commands");
                            // Each item packs details.ID. PageCommandReceived sends it back to the
                            // server as the alarm ID, and the events page uses it to fetch the
                            // alarm's events.
                            actions.Items.Add(new PageItem(GeneratePageID(PageID.LIST_ALARM_EVENTS, details.ID, EMPTY_SECONDPARAM), "Alarm's Events"));
                            actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.ACKNOWLEDGE_ALARM, details.ID, EMPTY_SECONDPARAM), "Acknowledge Alarm"));
                            actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.ANOTATE_ALARM, details.ID, EMPTY_SECONDPARAM), "Annotate Alarm"));
                            actions.Items.Add(new CommandItem(GeneratePageCommandID(PageCommandID.CLEAR_ALARM, details.ID, EMPTY_SECONDPARAM), "Clear Alarm"));

                            groups.Add(group);
                            groups.Add(actions);
                            break;
                        }
                    case PageID.EVENT_DETAILS:
                        {
                            Trace("Event Details Page Hit");
                            // Event details are fetched by ID like alarms, but the page lists
                            // fields only and adds no command group.
                            var details = ServerConnection.GetEventDetails(param.ToString());
                            var group = new Group("Event Details");
                            if (details.Message != String.Empty) group.Items.Add(new SimpleItem("Message: ", details.Message));
                            if (details.Module != string.Empty) group.Items.Add(new SimpleItem("Module: ", details.Module));
                            if (details.ProcessedJob != string.Empty) group.Items.Add(new SimpleItem("Processed Job: ", details.ProcessedJob));
                            if (details.Responsible != string.Empty) group.Items.Add(new SimpleItem("Responsible: ", details.Responsible));
                            if (details.Severity != string.Empty) group.Items.Add(new SimpleItem("Severity: ", details.Severity));
                            if (details.Source != string.Empty) group.Items.Add(new SimpleItem("Source: ", details.Source));
                            group.Items.Add(new SimpleItem("Updated Time: ", details.UpdatedTime.ToString()));
                            group.Items.Add(new SimpleItem("Raised Time: ", details.RaisedTime.ToString()));
                            group.Items.Add(new SimpleItem("Occurrences: ", details.Occurrences.ToString()));
                            groups.Add(group);
                            break;
                        }
                    default:
                        {
                            Trace(String.Format("Default page hit with page id {0} with param {1}", (int)pid, param));
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Traces the exception and appends an error row after any groups already built, so
                // the page still renders.
                Trace(String.Format("Exception Thrown: {0} - {1}", e.Message, e.StackTrace));
                var group = new Group();
                var simple = new SimpleItem("Invalid Item", "Error");
                group.Items.Add(simple);
                groups.Add(group);
            }
            return groups;
        }

        public override string GetPluginDescription()
        {
            return "Enables it's user to manage and monitor their Vembu StoreGrid instances.";
        }

        public override string GetPluginName()
        {
            return "Vembu StoreGrid Plugin";
        }

        /// <summary>
        /// Builds a new ServerConnection from the stored settings on each call, replacing the
        /// previous reference. When validation fails, the field keeps its old value, which is null
        /// before the first successful call.
        /// </summary>
        private void Connect()
        {
            // This repeats the settings check that the callers have just done, so each call reads
            // and validates the settings twice.
            if (ValidateConfiguration())
            {
                string host = GetValueForKey("hostname");
                var port = GetValueForKey("port");
                var username = GetValueForKey("username");
                var password = GetValueForKey("password");
                var protocol = GetValueForKey("protocol");
                // Validation only checks that the port is all digits, so a digit string beyond int
                // range makes int.Parse throw here.
                ServerConnection = new ServerConnection(host, int.Parse(port), username, password, protocol);
            }
        }

        /// <summary>
        /// Sets up the cache-clearing timer once at load and starts it only when autoClearCache is
        /// "true". After that, ValidateConfiguration keeps Enabled in step with the setting.
        /// </summary>
        public override void PluginLoaded()
        {
            regenerateCache.Interval = 3600000; //1 Hour
            regenerateCache.Tick += regenerateCache_Tick;
            if (GetValueForKey("autoClearCache") == "true")
            {
                regenerateCache.Enabled = true;
            }
        }

        private void regenerateCache_Tick(object sender, EventArgs e)
        {
            // Clears every cache only on a tick that falls within the 3 o'clock local hour. With
            // ticks an hour apart that is usually one clear per day, and the other ticks do
            // nothing.
            if (DateTime.Now.Hour == 3)
            {
                Trace("Auto Regenerate Cache Hit");
                ResellerCache.Clear();
                CustomerCache.Clear();
                ClientCache.Clear();
                BackupCache.Clear();
                AlarmCache.Clear();
                EventCache.Clear();
            }
        }

        //Expensive - Overkill
        private bool ValidateConfiguration()
        {
            //Get Data
            var host = GetValueForKey("hostname");
            // Every handler calls this before touching the server, so each call rereads all the
            // settings. It returns false on the first bad value, tracing which one, and as a side
            // effect syncs the cache timer with autoClearCache.
            var port = GetValueForKey("port");
            var username = GetValueForKey("username");
            var password = GetValueForKey("password");
            var protocol = GetValueForKey("protocol");
            var displaycriticalalarms = GetValueForKey("displayCriticalAlarm");
            var displaymajoralarms = GetValueForKey("displayMajorAlarm");
            var displayminoralarms = GetValueForKey("displayMinorAlarm");
            var displaywarningalarms = GetValueForKey("displayWarningAlarm");
            var notifycriticalalarms = GetValueForKey("notifyCriticalAlarm");
            var notifymajoralarms = GetValueForKey("notifyMajorAlarm");
            var notifyminoralarms = GetValueForKey("notifyMinorAlarm");
            var notifywarningalarms = GetValueForKey("notifyWarningAlarm");
            var displaycriticalevents = GetValueForKey("displayCriticalEvent");
            var displaymajorevents = GetValueForKey("displayMajorEvent");
            var displayminorevents = GetValueForKey("displayMinorEvent");
            var displaywarningevents = GetValueForKey("displayWarningEvent");
            var displayinformationevents = GetValueForKey("displayInformationEvent");
            var notifycriticalevents = GetValueForKey("notifyCriticalEvent");
            var notifymajorevents = GetValueForKey("notifyMajorEvent");
            var notifyminorevents = GetValueForKey("notifyMinorEvent");
            var notifywarningevents = GetValueForKey("notifyWarningEvent");
            var notifyinformationevents = GetValueForKey("notifyInformationEvent");
            var recursiveDeleteReseller = GetValueForKey("recursiveDeleteReseller");
            var recursiveDeleteCustomer = GetValueForKey("recursiveDeleteCustomer");
            var autoClearCache = GetValueForKey("autoClearCache");

            //Parse Data
            if (host == null || !Regex.IsMatch(host, "^[a-zA-Z.\\-0-9]+$"))
            {
                // Hostnames may contain only ASCII letters, digits, dots and hyphens, so addresses
                // with colons or underscores are rejected.
                Trace("Bad hostname: " + host);
                return false;
            }
            if (port == null || !Regex.IsMatch(port, "^[0-9]+$"))
            {
                // The port must be a non-empty run of digits; its numeric range is not checked
                // here.
                Trace("Bad port: " + port);
                return false;
            }
            if (username == null || !Regex.IsMatch(username, "^[a-zA-Z0-9]+$"))
            {
                // The username and password are limited to ASCII letters and digits. Unlike the
                // other fields, the password trace leaves out the value itself.
                Trace("Bad username: " + username);
                return false;
            }
            if (password == null || !Regex.IsMatch(password, "^[a-zA-Z0-9]+$"))
            {
                Trace("Bad password.");
                return false;
            }
            // && binds tighter than ||, so this rejects null or anything other than exactly
            // "HTTPS" or "HTTP"; the comparison is case-sensitive.
            if (protocol == null || protocol != "HTTPS" && protocol != "HTTP")
            {
                Trace("Bad protocol: " + protocol);
                return false;
            }
            // Again && binds tighter than ||, so each line means "neither "false" nor "true"". Any
            // flag that is missing (null) or spelled differently, such as "True", fails the whole
            // check.
            if (displaycriticalalarms != "false" && displaycriticalalarms != "true" ||
                displaymajoralarms != "false" && displaymajoralarms != "true" ||
                displayminoralarms != "false" && displayminoralarms != "true" ||
                displaywarningalarms != "false" && displaywarningalarms != "true" ||
                displaycriticalevents != "false" && displaycriticalevents != "true" ||
                displaymajorevents != "false" && displaymajorevents != "true" ||
                displayminorevents != "false" && displayminorevents != "true" ||
                displaywarningevents != "false" && displaywarningevents != "true" ||
                displayinformationevents != "false" && displayinformationevents != "true" ||
                notifycriticalalarms != "false" && notifycriticalalarms != "true" ||
                notifymajoralarms != "false" && notifymajoralarms != "true" ||
                notifyminoralarms != "false" && notifyminoralarms != "true" ||
                notifywarningalarms != "false" && notifywarningalarms != "true" ||
                notifycriticalevents != "false" && notifycriticalevents != "true" ||
                notifymajorevents != "false" && notifymajorevents != "true" ||
                notifyminorevents != "false" && notifyminorevents != "true" ||
                notifywarningevents != "false" && notifywarningevents != "true" ||
                notifyinformationevents != "false" && notifyinformationevents != "true" ||
                recursiveDeleteReseller != "false" && recursiveDeleteReseller != "true" ||
                recursiveDeleteCustomer != "false" && recursiveDeleteCustomer != "true" ||
                autoClearCache != "false" && autoClearCache != "true")
            {
                // All boolean settings share one trace message, so the log does not say which flag
                // was bad.
                Trace("Bad logical data in settings.");
                return false;
            }
            // Runs only after autoClearCache is known to be "true" or "false", so Boolean.Parse
            // cannot throw. The timer is only touched when its state differs from the setting.
            if (Boolean.Parse(autoClearCache) != regenerateCache.Enabled)
            {
                regenerateCache.Enabled = Boolean.Parse(autoClearCache);
            }
            return true;
        }
    }
}
