/*
 * Reads the computer's antivirus and firewall products from Security Center through WMI and from
 * the Windows Firewall COM manager, shows them in the agent's computer details, and notifies
 * changes in their state. PluginLoaded fills the shared Configuration, which decides which sources
 * ReadProducts queries, how the details are shown, and which changes notify and after what delay.
 * On each PluginDataCheck, CheckProducts matches each product read against knownProducts, the only
 * state kept between checks, and records a pending change with the time it was first seen. A
 * change is accepted into the known product at once if it does not notify, or once its timeout has
 * passed if it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using MM.Monitor.Client;
using NetFwTypeLib;

namespace MelviRia.SecurityPlugin {
    public class SecurityMonitorPlugin : ClientPlugin {
        /// <summary>
        /// Page id under which the product list is shown when PageDisplay puts it on its own page.
        /// </summary>
        private const int PRODUCTS_PAGE = 1;

        /// <summary>
        /// Its int values are stored in SecurityProduct.LastTryType, where None (0) means no change
        /// is pending.
        /// </summary>
        private enum Change { None, Outdated, Updated, Disabled, Enabled }

        private readonly Configuration configuration;
        /// <summary>
        /// Products seen in earlier checks, each holding the last accepted Enabled and Updated
        /// states and any pending change; entries are never removed, so a product that stops being
        /// read keeps its last state here.
        /// </summary>
        private readonly List<SecurityProduct> knownProducts = new List<SecurityProduct>();

        public SecurityMonitorPlugin() {
            configuration = new Configuration(this);
        }

        public override string GetPluginName() {
            return "Security Plugin";
        }

        public override string GetPluginDescription() {
            return "Watches the antivirus and firewall products of this computer.";
        }

        public override MM.Monitor.Client.Version GetMinimumRequiredAgentVersion() {
            return new MM.Monitor.Client.Version(2, 9, 3);
        }

        public override Form GetConfigurationForm() {
            return new ConfigurationForm(configuration);
        }

        public override void PluginLoaded() {
            configuration.Load();
        }

        /// <summary>
        /// Without PageDisplay the product list itself is the details group; with it, only a link
        /// to PRODUCTS_PAGE is shown, and the list is built when that page is asked for.
        /// </summary>
        public override Groups GetAdditionalComputerDetails() {
            if(!configuration.PageDisplay) {
                return GetPageDetails(PRODUCTS_PAGE);
            }

            var group = new Group("Security Products");
            group.Items.Add(new PageItem(PRODUCTS_PAGE, "Security Products"));
            return new Groups { group };
        }

        /// <summary>
        /// The same list is built whatever pageId is given, and the products are read anew rather
        /// than taken from knownProducts.
        /// </summary>
        public override Groups GetPageDetails(int pageId) {
            var group = new Group("Security Products");
            foreach(SecurityProduct product in ReadProducts()) {
                group.Items.Add(new SimpleItem(String.Format("[{0}] {1}", product.Type, product.Name),
                                               String.Format("Enabled: {0}; Updated: {1}", State(product.Enabled), State(product.Updated))));
            }
            return new Groups { group };
        }

        public override void PluginDataCheck() {
            // Each check reads the products again and passes the current time, which CheckProducts
            // compares with the time each pending change was first seen.
            CheckProducts(ReadProducts(), DateTime.Now);
        }

        // Compares the products read with those known, and notifies a change once it has held for its timeout.
        public void CheckProducts(IEnumerable<SecurityProduct> products, DateTime now) {
            foreach(SecurityProduct product in products) {
                SecurityProduct known = knownProducts.Find(product.Equals);
                // A product read for the first time becomes its own known record, so FindChange
                // sees no difference and its states are taken as they are.
                if(known == null) {
                    knownProducts.Add(known = product);
                }

                Change change = FindChange(known, product);
                if(change == Change.None) {
                    // Any pending change is dropped, and a state the known product lacks (null) is
                    // filled in from the reading; FindChange never compares a null state, so this
                    // is what lets a product that first reported no state start being compared
                    // later.
                    known.LastTryType = (int)Change.None;
                    known.Enabled = known.Enabled ?? product.Enabled;
                    known.Updated = known.Updated ?? product.Updated;
                } else if(!Notifies(product.Type, change)) {
                    // A change that is not to be notified is accepted at once, without waiting for
                    // a timeout.
                    Accept(known, product, change);
                } else {
                    // The time is set only when this kind of change first appears, so later checks
                    // that show the same change keep counting from that first sighting, while a
                    // different change restarts the clock.
                    if(known.LastTryType != (int)change) {
                        known.LastTryType = (int)change;
                        known.LastTry = now;
                    }
                    // A timeout of 0, the default when none is stored, sends the notification on
                    // the first check that sees the change.
                    int timeout = product.Type == SecurityProductType.Antivirus ? configuration.AntivirusTimeout : configuration.FirewallTimeout;
                    // E.g. with a 60 second timeout and a change first seen at 10:00:00, a check
                    // at 10:00:30 gives 30 and waits, while one at 10:01:00 gives 60 and sends.
                    if((now - known.LastTry).TotalSeconds >= timeout) {
                        SendNotificationToAllDevices(String.Format("{0} {1} is {2}", product.Type, product.Name, change), NotificationPriority.MEDIUM);
                        Accept(known, product, change);
                    }
                }

                Trace(known.ToString());
            }
        }

        /// <summary>
        /// The Updated state is checked before Enabled, so when both have changed this check
        /// reports Outdated or Updated, and the Enabled change is found only by a check after that
        /// one has been accepted.
        /// </summary>
        private static Change FindChange(SecurityProduct known, SecurityProduct product) {
            if(known.Updated.HasValue && product.Updated.HasValue && known.Updated != product.Updated) {
                return product.Updated.Value ? Change.Updated : Change.Outdated;
            }
            if(known.Enabled.HasValue && product.Enabled.HasValue && known.Enabled != product.Enabled) {
                return product.Enabled.Value ? Change.Enabled : Change.Disabled;
            }
            return Change.None;
        }

        /// <summary>
        /// Copies into the known product only the state that the change concerns, then clears the
        /// pending change; the other state is left for FindChange to report later.
        /// </summary>
        private static void Accept(SecurityProduct known, SecurityProduct product, Change change) {
            if(change == Change.Outdated || change == Change.Updated) {
                known.Updated = product.Updated;
            } else {
                known.Enabled = product.Enabled;
            }
            known.LastTryType = (int)Change.None;
        }

        /// <summary>
        /// Firewalls have no outdated or updated switches, so an Outdated or Updated change on a
        /// firewall never notifies and is accepted at once.
        /// </summary>
        private bool Notifies(SecurityProductType type, Change change) {
            if(type == SecurityProductType.Antivirus) {
                return configuration.AntivirusNotifications &&
                       (change == Change.Outdated && configuration.AntivirusOutdated || change == Change.Updated && configuration.AntivirusUpdated ||
                        change == Change.Disabled && configuration.AntivirusDisabled || change == Change.Enabled && configuration.AntivirusEnabled);
            }
            return configuration.FirewallNotifications &&
                   (change == Change.Disabled && configuration.FirewallDisabled || change == Change.Enabled && configuration.FirewallEnabled);
        }

        /// <summary>
        /// The Windows Firewall entry is added whenever its switch is on, even if its state could
        /// not be read.
        /// </summary>
        private List<SecurityProduct> ReadProducts() {
            var products = new List<SecurityProduct>();
            if(configuration.AntivirusMonitoring) {
                products.AddRange(ReadSecurityCenter(SecurityProductType.Antivirus, "AntiVirusProduct"));
            }
            if(configuration.FirewallMonitoring) {
                products.AddRange(ReadSecurityCenter(SecurityProductType.Firewall, "FirewallProduct"));
            }
            if(configuration.WindowsFirewallMonitoring) {
                products.Add(ReadWindowsFirewall());
            }
            return products;
        }

        private static List<SecurityProduct> ReadSecurityCenter(SecurityProductType type, string productClass) {
            string query = "SELECT * FROM " + productClass;
            // Tries the SecurityCenter2 namespace first and falls back to SecurityCenter when that
            // gives null or no properties.
            IEnumerable<PropertyData> properties = WMIHelper.QueryWMI(@"root\SecurityCenter2", query);
            if(properties == null || !properties.Any()) {
                properties = WMIHelper.QueryWMI(@"root\SecurityCenter", query);
            }

            var products = new List<SecurityProduct>();
            SecurityProduct product = null;
            string firstProperty = null;
            // Null from both queries gives an empty list.
            foreach(PropertyData property in properties ?? new PropertyData[0]) {
                // Each product's properties follow each other, in the same order.
                if(product == null || property.Name == firstProperty) {
                    // The name that opened the first product marks where each later product
                    // begins: with displayName first, every later displayName starts a new
                    // product.
                    firstProperty = property.Name;
                    product = new SecurityProduct { Type = type };
                    products.Add(product);
                }
                switch(property.Name) {
                    case "displayName":
                        product.Name = (string)property.Value;
                        break;
                    case "productState":
                        // E.g. a state of 0x1010 gives Enabled true and Updated false, and 0 gives
                        // Enabled false and Updated true.
                        product.Status = Convert.ToInt32(property.Value);
                        product.Enabled = (product.Status & 0x1000) != 0;
                        product.Updated = (product.Status & 0x10) == 0;
                        break;
                    case "onAccessScanningEnabled":
                    case "enabled":
                        // If this comes after productState, it overwrites the value derived there;
                        // a value that is not a bool gives null.
                        product.Enabled = property.Value as bool?;
                        break;
                    case "productUptoDate":
                        product.Updated = property.Value as bool?;
                        break;
                    case "versionNumber":
                        // A missing version, or one that does not parse, leaves Version null.
                        System.Version.TryParse(property.Value as string, out product.Version);
                        break;
                }
            }
            return products;
        }

        private static SecurityProduct ReadWindowsFirewall() {
            var product = new SecurityProduct { Name = "Windows Firewall", Type = SecurityProductType.Firewall, IsWindowsFirewall = true };
            try {
                // GetTypeFromProgID gives null when the ProgID is not registered; CreateInstance
                // then throws, so that case also ends in the catch.
                var manager = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                product.Enabled = manager.LocalPolicy.CurrentProfile.FirewallEnabled;
            } catch(Exception) {
                // No firewall service to ask: its state stays unknown.
            }
            return product;
        }

        private static string State(bool? value) {
            return !value.HasValue ? "Not set" : (value.Value ? "Yes" : "No");
        }
    }
}
