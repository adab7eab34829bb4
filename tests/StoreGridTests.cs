/*
 * Tests the backup-server plug-in against a local server that is loaded from a data file and
 * listens on a free loopback port. Plug-ins start from the example settings file, rewritten to
 * that port, plus each test's changes. The helpers flatten groups into items and find one page,
 * value or command by its exact title, then open or send it. Commands change the server's state,
 * so tests fetch pages again to see the effect. A test can start several plug-ins against the same
 * server and notification list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using MM.Monitor.Client;
using Xunit;

namespace Tests
{
    // Drives the StoreGrid plug-in through the example host against the StoreGrid stand-in on a free loopback port.
    public class StoreGridTests : IDisposable
    {
        /// <summary>
        /// The data file, the settings file and the plug-in are all read from the test assembly's
        /// folder.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(StoreGridTests).Assembly.Location);
        /// <summary>
        /// Each test instance loads a fresh server from the same file, so commands in one test do
        /// not carry into another.
        /// </summary>
        private readonly StoreGridServer.Server server = new StoreGridServer.Server(Path.Combine(Folder, "storegrid-data.xml"));
        private readonly List<string> notifications = new List<string>();
        private readonly int port;

        public StoreGridTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server can bind that number.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The server must be listening before any plug-in is started against it.
            server.Start(port);
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test because the class implements IDisposable.
            server.Stop();
        }

        // The example settings, pointed at this test's port, then the given changes.
        private ClientPlugin Start(params string[] changes)
        {
            // Every line starting "port=" gets this test's port, and other lines pass through. The
            // changes follow, so a later key such as "port=http" overrides the earlier one.
            var settings = File.ReadAllLines(Path.Combine(Folder, "storegrid.settings")).Select(l => l.StartsWith("port=") ? "port=" + port : l);
            var plugin = Host.Start("MelviRia.VembuStoreGridPlugin.dll", settings.Concat(changes).ToArray());
            // All plug-ins in a test share this list, which lets the check tests read a second
            // plug-in's message with Last.
            plugin.NotificationSent += (message, priority) => notifications.Add(message);
            return plugin;
        }

        private static IEnumerable<Item> Items(Groups groups)
        {
            // Flattens all groups, so a title is searched across every group of a page.
            return groups.SelectMany(g => g.Items);
        }

        private static string Value(Groups groups, string title)
        {
            // Titles are trimmed before comparing. Single throws if the title is missing or
            // appears twice.
            return Items(groups).OfType<SimpleItem>().Single(i => i.Title.Trim() == title).Value;
        }

        private static Groups Follow(ClientPlugin plugin, Groups groups, string title)
        {
            return plugin.GetPageDetails(Items(groups).OfType<PageItem>().Single(i => i.Title == title).PageId);
        }

        private static void Command(ClientPlugin plugin, Groups page, string title)
        {
            // The command is sent with 0 as the first argument.
            plugin.PageCommandReceived(0, Items(page).OfType<CommandItem>().Single(i => i.Title == title).CommandId);
        }

        private static string[] Titles(Groups groups)
        {
            return Items(groups).Select(i => i.Title).ToArray();
        }

        [Fact]
        public void InvalidSettingsShowInvalidConfiguration()
        {
            // Each change spoils one setting: a non-numeric port, an empty password, a protocol
            // the plug-in refuses, a non-boolean flag or an empty value. Both the details and the
            // first page must then show only the error item.
            foreach (var change in new[] { "port=http", "password=", "protocol=FTP", "notifyWarningAlarm=yes", "autoClearCache=" })
            {
                var plugin = Start(change);
                Assert.Equal(new[] { "Invalid Configuration" }, Titles(plugin.GetAdditionalComputerDetails()));
                Assert.Equal(new[] { "Invalid Configuration" }, Titles(plugin.GetPageDetails(100000000)));
            }
        }

        [Fact]
        public void DetailsOfferTheListsAndClearCache()
        {
            var details = Start().GetAdditionalComputerDetails();

            Assert.Equal(new[] { "Reseller List", "Alarm List", "Event List", "Clear Cache" }, Titles(details));
            // Clear Cache is the only command item, and its id equals the page id the other tests
            // open to get the reseller list.
            Assert.Equal(100000000, Items(details).OfType<CommandItem>().Single().CommandId);
        }

        [Fact]
        public void PagesLeadFromResellersDownToABackup()
        {
            var plugin = Start();
            var resellers = Follow(plugin, plugin.GetAdditionalComputerDetails(), "Reseller List");
            Assert.Equal(new[] { "North Backup", "South Storage" }, Titles(resellers));

            var reseller = Follow(plugin, resellers, "North Backup");
            Assert.Equal("1 Harbour Road", Value(reseller, "Address:"));
            Assert.Equal("1000 gigabytes", Value(reseller, "Backup Space Allotted:"));
            // Which commands a page offers depends on the record's state: here an active reseller
            // offers to disable web access.
            Assert.Contains("Disable Reseller Web Access", Titles(reseller));

            var customers = Follow(plugin, reseller, "Customer List");
            var customer = Follow(plugin, customers, "Globex");
            Assert.Equal("Perth", Value(customer, "City:"));
            Assert.Contains("Activate Customer", Titles(customer));
            // An inactive customer offers activation and no web-access command.
            Assert.DoesNotContain("Disable Customer Web Access", Titles(customer));

            // The nested calls read inside out: customer, then its client list, then the client.
            var client = Follow(plugin, Follow(plugin, Follow(plugin, customers, "Acme Ltd"), "Client List"), "acme-files");
            Assert.Equal("files@acme.example", Value(client, "Email:"));
            Assert.Contains("Upgrade Client", Titles(client));

            var backups = Follow(plugin, client, "Backup List");
            Assert.Equal(new[] { "Documents", "Photos" }, Titles(backups));
            var backup = Follow(plugin, backups, "Photos");
            Assert.Equal("/srv/north/acme/files/photos", Value(backup, "Location:"));
            Assert.Equal("Disabled", Value(backup, "Status:"));
            Assert.Contains("Activate Backup", Titles(backup));

            var initech = Follow(plugin, Follow(plugin, Follow(plugin, resellers, "South Storage"), "Customer List"), "Initech & Co");
            Assert.Equal("Exeter", Value(initech, "City:"));
        }

        [Fact]
        public void ListsPastTenItemsShowMore()
        {
            var plugin = Start();
            // The page is fetched on a task with a 30-second wait, so a hang fails the test
            // instead of blocking the run.
            var list = Task.Run(() => Follow(plugin, plugin.GetAdditionalComputerDetails(), "Event List"));
            Assert.True(list.Wait(TimeSpan.FromSeconds(30)), "The event list did not come back.");
            var events = list.Result;
            // The first page stops at eleven items, the first titled "Web Root", and one of them
            // is a "Show more items" page.
            Assert.Equal(11, Items(events).Count());
            Assert.Equal("Web Root", Titles(events)[0]);
            Assert.Equal("Backup started", Value(plugin.GetPageDetails(Items(events).OfType<PageItem>().First().PageId), "Message:"));

            var more = Follow(plugin, events, "Show more items");
            // The further page holds the remaining events in descending id order.
            Assert.Equal(new[] { 210005002, 210005001 }, Items(more).OfType<PageItem>().Select(i => i.PageId));
        }

        [Fact]
        public void AlarmsFollowTheDisplayKeysAndLeadToTheirEvents()
        {
            // With the other display keys off, the alarm list keeps only critical alarms, in
            // descending id order.
            var plugin = Start("displayMajorAlarm=false", "displayMinorAlarm=false", "displayWarningAlarm=false");
            var alarms = Follow(plugin, plugin.GetAdditionalComputerDetails(), "Alarm List");
            var critical = Items(alarms).OfType<PageItem>().ToList();
            Assert.Equal(new[] { 190004005, 190004004 }, critical.Select(i => i.PageId));
            Assert.All(critical, i => Assert.Equal("Critical", i.Subtitle));

            var alarm = plugin.GetPageDetails(190004004);
            // Multi-line alarm messages keep their line break.
            Assert.Equal("Backup location nearly full\n2% free", Value(alarm, "Message:"));
            Assert.Equal("3", Value(alarm, "Occurrences:"));

            var events = Follow(plugin, alarm, "Alarm's Events");
            // The display keys do not filter an alarm's events: a major event still shows here.
            Assert.Equal(new[] { "Critical", "Major" }, Items(events).OfType<PageItem>().Select(i => i.Subtitle));
            var details = plugin.GetPageDetails(Items(events).OfType<PageItem>().Last().PageId);
            Assert.Equal("5% free", Value(details, "Message:"));
            Assert.Equal("Storage Manager", Value(details, "Responsible:"));
        }

        [Fact]
        public void GroupCommandsShowOnTheNextPage()
        {
            var plugin = Start();
            var resellers = plugin.GetPageDetails(100000000);
            // Each command is sent from a freshly fetched page, so it always acts on the
            // reseller's current state.
            Command(plugin, Follow(plugin, resellers, "North Backup"), "Disable Reseller");
            Command(plugin, Follow(plugin, resellers, "North Backup"), "Disable Reseller Web Access");
            var reseller = Follow(plugin, resellers, "North Backup");
            Assert.Contains("Activate Reseller", Titles(reseller));
            Assert.DoesNotContain("Disable Reseller Web Access", Titles(reseller));

            var customers = Follow(plugin, reseller, "Customer List");
            Command(plugin, Follow(plugin, customers, "Globex"), "Delete Customer");
            Assert.Equal(new[] { "Acme Ltd" }, Titles(Follow(plugin, reseller, "Customer List")));

            var clients = Follow(plugin, Follow(plugin, customers, "Acme Ltd"), "Client List");
            Command(plugin, Follow(plugin, clients, "acme-files"), "Upgrade Client");
            Command(plugin, Follow(plugin, clients, "acme-files"), "Disable Client");
            // Skip(5) passes over the five detail items and checks only the links and commands.
            // After the upgrade and disable, "Upgrade Client" is gone and "Activate Client"
            // appears.
            Assert.Equal(new[] { "Backup List", "Client Alarms", "Activate Client", "Delete Client", "Disable Client Web Access" },
                         Titles(Follow(plugin, clients, "acme-files")).Skip(5));

            Command(plugin, Follow(plugin, resellers, "North Backup"), "Delete Reseller");
            Assert.Equal(new[] { "South Storage" }, Titles(plugin.GetPageDetails(100000000)));

            // This second plug-in talks to the same server, so the earlier deletions still hold.
            // With recursive deletion off, deleting the customer and then its reseller still
            // leaves the customer listed.
            var keeping = Start("recursiveDeleteReseller=false", "recursiveDeleteCustomer=false");
            var south = Follow(keeping, keeping.GetPageDetails(100000000), "South Storage");
            Command(keeping, Follow(keeping, Follow(keeping, south, "Customer List"), "Initech & Co"), "Delete Customer");
            // The south page was fetched before the customer command, and its Delete Reseller item
            // is reused.
            Command(keeping, south, "Delete Reseller");
            Assert.Equal(new[] { "Initech & Co" }, Titles(Follow(keeping, south, "Customer List")));
        }

        [Fact]
        public void BackupAndAlarmCommandsShowOnTheNextPage()
        {
            var plugin = Start();
            var backups = Follow(plugin, Follow(plugin, Follow(plugin, Follow(plugin, Follow(plugin,
                plugin.GetPageDetails(100000000), "North Backup"), "Customer List"), "Acme Ltd"), "Client List"), "acme-files");
            backups = Follow(plugin, backups, "Backup List");
            Command(plugin, Follow(plugin, backups, "Documents"), "Disable Backup");
            Assert.Equal("Disabled", Value(Follow(plugin, backups, "Documents"), "Status:"));
            Command(plugin, Follow(plugin, backups, "Documents"), "Activate Backup");
            Assert.Equal("Enabled", Value(Follow(plugin, backups, "Documents"), "Status:"));

            // Acknowledging sets the status to "1", and annotating appends a fixed line to the
            // message.
            Command(plugin, plugin.GetPageDetails(190004004), "Acknowledge Alarm");
            Command(plugin, plugin.GetPageDetails(190004004), "Annotate Alarm");
            var alarm = plugin.GetPageDetails(190004004);
            Assert.Equal("1", Value(alarm, "Status:"));
            Assert.EndsWith("2% free\nAnotated via PC Monitor", Value(alarm, "Message:"));

            Command(plugin, alarm, "Clear Alarm");
            var alarms = plugin.GetPageDetails(180000000);
            // The clear leaves four alarms in the list, and Clear All Alarms empties it.
            Assert.Equal(4, Items(alarms).OfType<PageItem>().Count());
            Command(plugin, alarms, "Clear All Alarms");
            Assert.Empty(Items(plugin.GetPageDetails(180000000)).OfType<PageItem>());
        }

        [Fact]
        public void ChecksNotifyNewAlarmsAndEventsBySeverityOnce()
        {
            var plugin = Start();
            plugin.PluginDataCheck();
            // One message reports the counts of new alarms and events by severity.
            Assert.Equal(new[] { "You have:\nCritical Alarms: 2\nMajor Alarms: 1\nCritical Events: 2\nMajor Events: 2\nMinor Events: 1\nWarning Events: 2\n" }, notifications);

            // A second check finds nothing newer, so no message is added.
            plugin.PluginDataCheck();
            Assert.Single(notifications);

            // The lastAlarmID and lastEventID settings move the starting point, so only items past
            // them count: two critical alarms become one.
            var since = Start("lastAlarmID=4004", "lastEventID=5006");
            since.PluginDataCheck();
            Assert.Equal("You have:\nCritical Alarms: 1\nCritical Events: 2\n", notifications.Last());
        }

        [Fact]
        public void ChecksOfInformationEventsAlsoNotifyOnce()
        {
            // Every notification kind is turned off except information events.
            var onlyInformation = new[] { "notifyCriticalAlarm=false", "notifyMajorAlarm=false", "notifyCriticalEvent=false", "notifyMajorEvent=false",
                                          "notifyMinorEvent=false", "notifyWarningEvent=false", "notifyInformationEvent=true" };
            var plugin = Start(onlyInformation);
            plugin.PluginDataCheck();
            plugin.PluginDataCheck();

            // The second check sends nothing, so only one message arrives.
            Assert.Equal(new[] { "You have:\nInformation Events: 5\n" }, notifications);

            // Starting past event 5008 leaves two information events, and again only the first
            // check reports them.
            var since = Start(onlyInformation.Concat(new[] { "lastEventID=5008" }).ToArray());
            since.PluginDataCheck();
            since.PluginDataCheck();
            Assert.Equal("You have:\nInformation Events: 2\n", notifications.Last());
            Assert.Equal(2, notifications.Count);
        }

        [Fact]
        public void ChecksSendNothingInMaintenanceModeOrWhenNotificationsAreOff()
        {
            var plugin = Start();
            // Neither maintenance mode nor notifications turned off send anything.
            plugin.ComputerInfo.InMaintenanceMode = true;
            plugin.PluginDataCheck();
            plugin.ComputerInfo.InMaintenanceMode = false;
            plugin.CanSendNotifications = false;
            plugin.PluginDataCheck();

            Assert.Empty(notifications);
            // No check recorded progress, so lastAlarmID stays unset.
            Assert.Null(plugin.GetValueForKey("lastAlarmID"));
        }

        [Fact]
        public void TheFormSavesSettingsThatPassValidation()
        {
            // Started without settings and without the test's notification hook, so only the form
            // supplies the server's address and credentials.
            var plugin = Host.Start("MelviRia.VembuStoreGridPlugin.dll");
            using (var form = plugin.GetConfigurationForm())
            {
                // Showing the form creates its controls; the Controls indexer finds direct
                // children by name only.
                form.Show();
                form.Controls["hostname"].Text = "127.0.0.1";
                form.Controls["port"].Text = port.ToString();
                form.Controls["username"].Text = "admin";
                form.Controls["password"].Text = "storegrid1";
                ((CheckBox)form.Controls["displayCriticalAlarm"]).Checked = true;
                ((Button)form.Controls["btn_save"]).PerformClick();
            }

            // The fields left alone are saved with their defaults: HTTP and no warning-alarm
            // notifications.
            Assert.Equal("HTTP", plugin.GetValueForKey("protocol"));
            Assert.Equal("false", plugin.GetValueForKey("notifyWarningAlarm"));
            // The saved settings take effect at once: the alarm page reaches the server at the
            // typed port and shows only the two critical alarms.
            var alarms = plugin.GetPageDetails(180000000);
            Assert.Equal(new[] { "Critical", "Critical" }, Items(alarms).OfType<PageItem>().Select(i => i.Subtitle));
        }
    }
}
