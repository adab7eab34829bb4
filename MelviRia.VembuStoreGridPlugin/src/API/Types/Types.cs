/*
 * Plain field holders that ServerConnection fills from parsed XML attribute rows, copying each
 * column by position; ID and Name come from Entity, and the detail types extend the list types
 * with extra columns.
 */
using System;

namespace MelviRia.VembuStoreGridPlugin.API.Types
{
    internal class Alarm : Entity
    {
        public string Severity;
        public string Responsible;
        public string ProcessedJob;
    }
    internal class AlarmDetails : Alarm
    {
        public string Source;
        /// <summary>
        /// Left at default(DateTime) when the server sends this attribute empty.
        /// </summary>
        public DateTime RaisedTime;
        public DateTime UpdatedTime;
        public string Module;
        public string Message;
        public int Occurrences;
        public int Status;
    }
    internal class Reseller : Entity { }
    
    internal class Customer : Entity { }
    
    /// <summary>
    /// Shares Alarm's fields, so event lists and alarm lists fill them from the same columns.
    /// </summary>
    internal class Event : Alarm { }
    
    internal class BackupDetails : Entity
    {
        public string ClientName;
        public int ClientID;
        public int Status;
        public string Location;
        public long SpaceUsed;
        public long BandwidthUsed;
        public DateTime BackupStartTime;
        public DateTime BackupEndTime;
        public DateTime LastConnectedTime;
        public int FullBackupCount;
        public int IncrementalBackupCount;
        public long ProtectedFilesCount;
        public long SkippedFilesCount;
        public int BackupStatus;
        public int ReplicationStatus;
    }
}
