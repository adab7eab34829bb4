/*
 * Defines the integer ids of the StoreGrid plug-in's page commands and pages, grouped into regions
 * for resellers, customers, clients, backups, alarms and, for pages only, events. Each enum runs
 * from 10 without gaps (page commands to 34, pages to 25), so the ids within one enum are
 * distinct. The two enums reuse the same numbers, so an id's meaning depends on which enum it is
 * read as: 10 is ACTIVATE_RESELLER as a page command and LIST_RESELLERS as a page, as well as
 * CommandID.CLEAR_CACHE.
 */
namespace MelviRia.VembuStoreGridPlugin
{
    internal enum PageCommandID : int
    {
        #region Reseller
            ACTIVATE_RESELLER = 10,
            DEACTIVATE_RESELLER = 11,
            DELETE_RESELLER = 12,
            ENABLE_RESELLER_WEBACCESS = 13,
            DISABLE_RESELLER_WEBACCESS = 14,
            UPDATE_RESELLER_PASSWORD = 15,
        #endregion
        #region Customer
            ACTIVATE_CUSTOMER = 16,
            DEACTIVATE_CUSTOMER = 17,
            DELETE_CUSTOMER = 18,
            ENABLE_CUSTOMER_WEBACCESS = 19,
            DISABLE_CUSTOMER_WEBACCESS = 20,
            UPDATE_CUSTOMER_PASSWORD = 21,
        #endregion
        #region Client
            ACTIVATE_CLIENT = 22,
            DEACTIVATE_CLIENT = 23,
            DELETE_CLIENT = 24,
            ENABLE_CLIENT_WEBACCESS = 25,
            DISABLE_CLIENT_WEBACCESS = 26,
            UPDATE_CLIENT_PASSWORD = 27,
            UPGRADE_CLIENT = 28,
        #endregion
        #region Backup
            ACTIVATE_BACKUP = 29,
            DEACTIVATE_BACKUP = 30,
        #endregion
        #region Alarm
            ACKNOWLEDGE_ALARM = 31,
            ANOTATE_ALARM = 32,
            CLEAR_ALARM = 33,
            CLEAR_ALL_ALARMS = 34
        #endregion
    }

    internal enum PageID : int
    {
        #region Resellers
            LIST_RESELLERS = 10,
            RESELLER_DETAILS = 11,
        #endregion
        #region Customer
            LIST_CUSTOMERS = 12,
            CUSTOMER_DETAILS = 13,
        #endregion
        #region Client
            LIST_CLIENTS = 14,
            CLIENT_DETAILS = 15,
        #endregion
        #region Backup
            LIST_BACKUPS = 16,
            BACKUP_DETAILS = 17,
        #endregion
        #region Alarm
            LIST_ALARMS = 18,
            ALARM_DETAILS = 19,
        #endregion
        #region Event
            LIST_EVENTS = 20,
            EVENT_DETAILS = 21,
        #endregion
        #region Related alarms and events
            LIST_RESELLER_ALARMS = 22,
            LIST_CUSTOMER_ALARMS = 23,
            LIST_CLIENT_ALARMS = 24,
            LIST_ALARM_EVENTS = 25
        #endregion
    }
}
