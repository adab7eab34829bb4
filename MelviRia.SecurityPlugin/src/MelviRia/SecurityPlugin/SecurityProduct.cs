/*
 * Describes one detected antivirus or firewall product. Enabled and Updated are nullable so an
 * unknown state prints as "Not set" instead of "No". Two products are equal when their Name and
 * Type match, whatever their other fields hold.
 */
using System;

namespace MelviRia.SecurityPlugin {
    public enum SecurityProductType { Antivirus, Firewall }

    public class SecurityProduct : IEquatable<SecurityProduct> {
        public bool? Enabled;
        public bool IsWindowsFirewall;
        public int LastTryType;
        public string Name;
        public int Status;
        public SecurityProductType Type;
        public bool? Updated;
        public Version Version;
        /// <summary>
        /// Starts one tick after DateTime.MinValue, so ToString prints 0:00:00 until it is
        /// assigned.
        /// </summary>
        public DateTime LastTry = new DateTime(1);

        public override string ToString() {
            return String.Format("[{0}] {1} (Enabled: {2}; Updated: {3}) - LastTry: {4} & LastTryType: {5}", Type, Name,
                                 !Enabled.HasValue ? "Not set" : (Enabled.Value ? "Yes" : "No"),
                                 !Updated.HasValue ? "Not set" : (Updated.Value ? "Yes" : "No"),
                                 LastTry.ToString("H:mm:ss"), LastTryType);
        }

        public bool Equals(SecurityProduct other) {
            if(other == null) {
                return false;
            }

            // Name must be non-null on this instance.
            return Name.Equals(other.Name) && Type.Equals(other.Type);
        }
    }
}
