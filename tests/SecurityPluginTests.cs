/*
 * Tests the security-monitoring plug-in by starting it through the host with key=value settings,
 * then checking its configuration dialog, its detail items and the notifications raised by
 * CheckProducts. Each plug-in a test starts is wired through the Start helper to one shared
 * notifications list. Dialog controls are looked up by name, and the dialog's private save step is
 * reached by reflection. CheckProducts takes an explicit time, so the timeout test can step the
 * clock without waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MelviRia.SecurityPlugin;
using MM.Monitor.Client;
using Xunit;

namespace Tests
{
    public class SecurityPluginTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so this list starts empty in
        /// every test and collects messages from every plug-in that test starts.
        /// </summary>
        private readonly List<string> notifications = new List<string>();

        private SecurityMonitorPlugin Start(params string[] settings)
        {
            // The cast throws InvalidCastException if the loaded plug-in is not a
            // SecurityMonitorPlugin.
            var plugin = (SecurityMonitorPlugin)Host.Start("MelviRia.SecurityPlugin.dll", settings);
            // Only the message is kept; the priority is dropped.
            plugin.NotificationSent += (message, priority) => notifications.Add(message);
            return plugin;
        }

        /// <summary>
        /// Null for enabled or updated stands for an unknown state. The name "Guard" is what shows
        /// up in texts such as "Antivirus Guard is Disabled".
        /// </summary>
        private static SecurityProduct Product(SecurityProductType type, bool? enabled, bool? updated)
        {
            return new SecurityProduct { Name = "Guard", Type = type, Enabled = enabled, Updated = updated };
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Searching all children reaches controls inside nested containers; Single throws if
            // the name is missing or used twice, so a renamed control fails here.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void TheDialogShowsTheStoredSettingsAndStoresWhatIsSaved()
        {
            var plugin = Start("AntivirusDisabled=true", "AntivirusTimeout=42", "FirewallMonitoring=false");
            using (var form = plugin.GetConfigurationForm())
            {
                Assert.True(Control<CheckBox>(form, "avDisabled").Checked);
                Assert.False(Control<CheckBox>(form, "fwMonitoring").Checked);
                // No setting names this box, so this checks its default.
                Assert.True(Control<CheckBox>(form, "avMonitoring").Checked);
                Assert.Equal(42, Control<NumericUpDown>(form, "avTimeout").Value);

                Control<CheckBox>(form, "pgView").Checked = true;
                Control<NumericUpDown>(form, "fwTimeout").Value = 300;
                // SaveSettings is private, so it is found with NonPublic | Instance; if it is
                // renamed, GetMethod returns null and Invoke throws NullReferenceException. It
                // runs while the form is still undisposed.
                form.GetType().GetMethod("SaveSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            }

            Assert.Equal("true", plugin.GetValueForKey("PageDisplay"));
            Assert.Equal("300", plugin.GetValueForKey("FirewallTimeout"));
            // The dialog never touched these two, so the stored values are written back unchanged.
            Assert.Equal("false", plugin.GetValueForKey("FirewallMonitoring"));
            Assert.Equal("42", plugin.GetValueForKey("AntivirusTimeout"));
        }

        [Fact]
        public void TheDialogTicksNotificationsWhenAFilterIsTickedAndClearsThemWithTheLast()
        {
            using (var form = Start("AntivirusNotifications=true", "AntivirusOutdated=true").GetConfigurationForm())
            {
                // Outdated is the only ticked antivirus filter, so unticking it clears the
                // notifications box.
                Control<CheckBox>(form, "avOutdated").Checked = false;
                Assert.False(Control<CheckBox>(form, "avNotifications").Checked);

                Control<CheckBox>(form, "avEnabled").Checked = true;
                Assert.True(Control<CheckBox>(form, "avNotifications").Checked);

                // The firewall boxes follow the same rule on their own, even with no firewall
                // notification setting given.
                Control<CheckBox>(form, "fwDisabled").Checked = true;
                Assert.True(Control<CheckBox>(form, "fwNotifications").Checked);
            }
        }

        [Fact]
        public void DetailsListTheProductsOrAPageForThemInPageView()
        {
            // With no settings, the details hold one group with one item, for the built-in
            // firewall; unknown states read "Not set".
            var listed = Start().GetAdditionalComputerDetails().Single().Items.Cast<SimpleItem>().Single();
            Assert.Equal("[Firewall] Windows Firewall", listed.Title);
            Assert.Equal("Enabled: Not set; Updated: Not set", listed.Value);

            var plugin = Start("PageDisplay=true");
            // In page view the group holds a single page item, and opening its PageId gives the
            // product list.
            var page = (PageItem)plugin.GetAdditionalComputerDetails().Single().Items.Single();
            Assert.Equal("[Firewall] Windows Firewall", plugin.GetPageDetails(page.PageId).Single().Items.Single().Title);

            Assert.Empty(Start("WindowsFirewallMonitoring=false").GetAdditionalComputerDetails().Single().Items);
        }

        [Fact]
        public void ACheckNotifiesAChangeIntoATickedStateOnce()
        {
            var plugin = Start("AntivirusNotifications=true", "AntivirusDisabled=true");
            var now = DateTime.Now;

            // This first check sets the starting state; an enabled product is not in the ticked
            // Disabled state, so nothing is sent.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Antivirus, true, true) }, now);
            Assert.Empty(notifications);

            // No timeout is set, so the change into Disabled notifies even though both checks
            // share one time. The repeated identical check adds nothing.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Antivirus, false, true) }, now);
            plugin.CheckProducts(new[] { Product(SecurityProductType.Antivirus, false, true) }, now);
            Assert.Equal(new[] { "Antivirus Guard is Disabled" }, notifications);

            // Changes into states whose box is not ticked, or of unknown state, pass silently.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Antivirus, false, false) }, now);
            plugin.CheckProducts(new[] { Product(SecurityProductType.Antivirus, true, null) }, now);
            // Firewall changes stay silent because only antivirus notifications are on.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, true, null) }, now);
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, false, null) }, now);
            Assert.Single(notifications);

            // Coming from (true, null), this is a fresh change into Disabled, so it notifies a
            // second time. Updated=false adds nothing because Outdated is not ticked.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Antivirus, false, false) }, now);
            Assert.Equal("Antivirus Guard is Disabled", notifications.Last());
            Assert.Equal(2, notifications.Count);
        }

        [Fact]
        public void ACheckNotifiesOnlyWithNotificationsOnForThatKind()
        {
            // FirewallEnabled is ticked, but firewall notifications stay off.
            var plugin = Start("AntivirusNotifications=true", "AntivirusEnabled=true", "FirewallEnabled=true");
            var now = DateTime.Now;

            // The first check records both products as disabled; the second moves both to enabled,
            // and only the antivirus change is reported.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, false, null), Product(SecurityProductType.Antivirus, false, null) }, now);
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, true, null), Product(SecurityProductType.Antivirus, true, null) }, now);

            Assert.Equal(new[] { "Antivirus Guard is Enabled" }, notifications);
        }

        [Fact]
        public void ACheckWaitsForTheNewStateToHoldForTheTimeout()
        {
            var plugin = Start("FirewallNotifications=true", "FirewallDisabled=true", "FirewallTimeout=60");
            var start = DateTime.Now;
            // Trace with a 60-second timeout: disabled at 0 s, back to enabled at 50 s, disabled
            // again at 70 s and still disabled at 120 s, which is only 50 s held.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, true, null) }, start);

            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, false, null) }, start);
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, true, null) }, start.AddSeconds(50));
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, false, null) }, start.AddSeconds(70));
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, false, null) }, start.AddSeconds(120));
            Assert.Empty(notifications);

            // At 130 s the Disabled state has held 60 s since 70 s, so it reaches the timeout and
            // notifies once. The flip at 50 s had restarted the wait.
            plugin.CheckProducts(new[] { Product(SecurityProductType.Firewall, false, null) }, start.AddSeconds(130));
            Assert.Equal(new[] { "Firewall Guard is Disabled" }, notifications);
        }
    }
}
