/*
 * Adds contact details, login name, web access, status and backup storage and bandwidth figures to
 * an entity's identifier and name.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types {
    internal class DetailedEntity : Entity {
        public string Address;
        public string BackupLocation;
        public long BackupSpaceAllotted;
        public long BackupSpaceUsed;
        public long BandwidthUsed;
        public string City;
        public string Email;
        public string Fax;
        public string Notes;
        public string Phone;
        public int Status;
        public string Username;
        public bool WebAccess;
    }
}
