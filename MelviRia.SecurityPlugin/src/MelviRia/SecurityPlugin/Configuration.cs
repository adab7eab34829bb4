/*
 * Keeps the security plug-in's settings in public fields and copies them to and from the agent's
 * key-value store by reflection, each field's name serving as its key. Load parses each stored
 * string into the field's type and leaves fields that have no stored value at their defaults. Save
 * writes each public field back as lower-case text.
 */
using System;
using System.Reflection;
using MM.Monitor.Client;

namespace MelviRia.SecurityPlugin {
    // The plug-in's settings, kept by the agent under the names of these fields.
    public class Configuration {
        private readonly ClientPlugin plugin;

        public bool AntivirusMonitoring = true;
        public bool FirewallMonitoring = true;
        public bool WindowsFirewallMonitoring = true;
        public bool AntivirusNotifications;
        public bool FirewallNotifications;
        public bool AntivirusOutdated;
        public bool AntivirusUpdated;
        public bool AntivirusDisabled;
        public bool AntivirusEnabled;
        public bool FirewallDisabled;
        public bool FirewallEnabled;
        public bool PageDisplay;
        public int AntivirusTimeout;
        public int FirewallTimeout;

        public Configuration(ClientPlugin plugin) {
            this.plugin = plugin;
        }

        public void Load() {
            // GetFields sees public fields only, so the private plugin reference is never stored
            // or loaded.
            foreach(FieldInfo field in GetType().GetFields()) {
                string value = plugin.GetValueForKey(field.Name);
                if(value != null) {
                    field.SetValue(this, Convert.ChangeType(value, field.FieldType));
                }
            }
        }

        public void Save() {
            foreach(FieldInfo field in GetType().GetFields()) {
                plugin.SetValueForKey(field.Name, field.GetValue(this).ToString().ToLower());
            }
        }
    }
}
