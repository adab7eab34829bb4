using System;
using System.Collections.Generic;

using MelviRia.VembuStoreGridPlugin.API.Types;

namespace MelviRia.VembuStoreGridPlugin.API
{
    // Provides access to resellers, customers, clients, backups, alarms and events
    internal class ServerConnection : BaseConnection
    {
        public ServerConnection(string host, int port, string username, string password, string protocol)
            : base(username, password)
        {
            URL = string.Format("{0}://{1}:{2}/sgwebservice.php", protocol, host, port);
        }

        #region Reseller
        /// <summary>
        /// Returns a count number of resellers starting with startIndex
        /// </summary>
        /// <param name="startIndex">Index to start at</param>
        /// <param name="count">Number of resellers to get</param>
        /// <returns>List of resellers</returns>
        public List<Reseller> GetResellerList(int StartIndex, int Count)
        {
            List<Reseller> list = new List<Reseller>();

            string answer = FetchDataFromServer("ListResellers", string.Format("&From={0}&ResultSize={1}", StartIndex, Count));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 2, "/StoreGrid/GroupConfiguration/ListGroup/Group");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Reseller Res = new Reseller();
                Res.ID = items[i, 0];
                Res.Name = items[i, 1];

                list.Add(Res);
            }
            return list;
        }
        /// <summary>
        /// Gets the details of the supplied reseller
        /// </summary>
        /// <param name="ResellerName">Name of the reseller</param> 
        /// <returns>Reseller</returns> 
        public ResellerDetails GetResellerDetails(string ResellerName)
        {
            string answer = FetchDataFromServer("GetResellerData", string.Format("&From=0&ResultSize=1&ResellerName={0}", Uri.EscapeDataString(ResellerName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 41, "/StoreGrid/GroupConfiguration/Group");

            if (items.GetLength(0) != 1) return null;

            ResellerDetails Res = new ResellerDetails();
            Res.ID = items[0, 0];
            Res.Name = items[0, 1];
            Res.Email = items[0, 16];
            Res.Address = items[0, 17].Replace("%20", " ");
            Res.City = items[0, 18];
            Res.Phone = items[0, 19];
            Res.Fax = items[0, 20];
            Res.BackupSpaceUsed = ParseLong(items[0, 23]);
            Res.BandwidthUsed = ParseLong(items[0, 26]);
            Res.Notes = items[0, 29];
            Res.Status = int.Parse(items[0, 31]);
            Res.BackupLocation = items[0, 32];
            Res.BackupSpaceAllotted = ParseLong(items[0, 33]);

            if (items[0, 37] == "0")
                Res.WebAccess = false;
            else
                Res.WebAccess = true;

            Res.Username = items[0, 38];

            return Res;
        }

        /// <summary>
        /// Enables the specified reseller
        /// </summary>
        /// <param name="ResellerName">Name of the reseller</param> 
        public void ActivateReseller(string ResellerName)
        {
            FetchDataFromServer("ActivateReseller", string.Format("&From=0&ResultSize=1&ResellerName={0}", Uri.EscapeDataString(ResellerName)));
        }

        /// <summary>
        /// Deactivate the specified reseller
        /// </summary>
        /// <param name="ResellerName">Name of the reseller</param> 
        public void DeActivateReseller(string ResellerName)
        {
            FetchDataFromServer("DeActivateReseller", string.Format("&From=0&ResultSize=1&ResellerName={0}", Uri.EscapeDataString(ResellerName)));
        }

        /// <summary>
        /// Deletes the reseller
        /// </summary>
        /// <param name="ResellerName">Name of the reseller</param> 
        /// <param name="Recursive">Recursively remove</param>
        public void DeleteReseller(string ResellerName, bool Recursive)
        {
            FetchDataFromServer("DeleteReseller", string.Format("&From=0&ResultSize=1&ResellerName={0}&DeleteAllSubGroups={1}", Uri.EscapeDataString(ResellerName), Recursive ? 1 : 0));
        }

        /// <summary>
        /// Enables the web access for the reseller
        /// </summary> 
        /// <param name="ResellerName">Name of the reseller</param>
        /// <param name="Username">Desired username</param>
        /// <param name="Password">Desired password</param>
        public void EnableResellerWebAccess(string ResellerName, string Username, string Password)
        {
            FetchDataFromServer("EnableResellerWebAccess", string.Format("&From=0&ResultSize=1&ResellerName={0}&WebUserName={1}&WebPassword={2}", Uri.EscapeDataString(ResellerName), Uri.EscapeDataString(Username), Uri.EscapeDataString(Password)));
        }

        /// <summary>
        /// Updates the web access for the reseller
        /// </summary> 
        /// <param name="ResellerName">Name of the reseller</param>
        /// <param name="Username">Desired username</param>
        /// <param name="Password">Desired password</param>
        public void UpdateResellerPassword(string ResellerName, string Username, string Password)
        {
            FetchDataFromServer("UpdateResellerPassword", string.Format("&From=0&ResultSize=1&ResellerName={0}&WebUserName={1}&WebPassword={2}", Uri.EscapeDataString(ResellerName), Uri.EscapeDataString(Username), Uri.EscapeDataString(Password)));
        }

        /// <summary>
        /// Disables the web access for the reseller
        /// </summary> 
        /// <param name="ResellerName">Name of the reseller</param>
        public void DisableResellerWebAccess(string ResellerName)
        {
            FetchDataFromServer("DisableResellerWebAccess", string.Format("&From=0&ResultSize=1&ResellerName={0}", Uri.EscapeDataString(ResellerName)));
        }
        #endregion Reseller

        #region Customer
        /// <summary>
        /// Returns a count number of customers starting with startIndex
        /// </summary>
        /// <param name="startIndex">Index to start at</param>
        /// <param name="count">Number of customers to get</param>
        /// <param name="resellerName">Name of reseller context</param>
        /// <returns>List of customers</returns>
        public List<Customer> GetCustomerList(int StartIndex, int Count, string ResellerName)
        {
            List<Customer> list = new List<Customer>();

            string answer = FetchDataFromServer("ListCustomers", string.Format("&From={0}&ResultSize={1}&ResellerName={2}", StartIndex, Count, Uri.EscapeDataString(ResellerName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 2, "/StoreGrid/GroupConfiguration/ListGroup/Group");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Customer Res = new Customer();
                Res.ID = items[i, 0];
                Res.Name = items[i, 1];

                list.Add(Res);
            }
            return list;
        }
        /// <summary>
        /// Gets the details of the supplied customer
        /// </summary>
        /// <param name="CustomerName">Name of the customer</param> 
        /// <returns>Customer</returns> 
        public CustomerDetails GetCustomerDetails(string CustomerName)
        {
            string answer = FetchDataFromServer("GetCustomerData", string.Format("&From=0&ResultSize=1&CustomerName={0}", Uri.EscapeDataString(CustomerName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 37, "/StoreGrid/GroupConfiguration/Group");

            if (items.GetLength(0) != 1) return null;

            CustomerDetails Res = new CustomerDetails();
            Res.ID = items[0, 0];
            Res.Name = items[0, 1];
            Res.Email = items[0, 12];
            Res.Address = items[0, 13].Replace("%20", " ");
            Res.City = items[0, 14];
            Res.Phone = items[0, 15];
            Res.Fax = items[0, 16];
            Res.BackupSpaceUsed = ParseLong(items[0, 19]);
            Res.BandwidthUsed = ParseLong(items[0, 22]);
            Res.Notes = items[0, 25];
            Res.Status = int.Parse(items[0, 27]);
            Res.BackupLocation = items[0, 28];
            Res.BackupSpaceAllotted = ParseLong(items[0, 29]);

            if (items[0, 33] == "0")
                Res.WebAccess = false;
            else
                Res.WebAccess = true;

            Res.Username = items[0, 34];

            return Res;
        }

        /// <summary>
        /// Enables the specified customer
        /// </summary>
        /// <param name="CustomerName">Name of the customer</param> 
        public void ActivateCustomer(string CustomerName)
        {
            FetchDataFromServer("ActivateCustomer", string.Format("&From=0&ResultSize=1&CustomerName={0}", Uri.EscapeDataString(CustomerName)));
        }

        /// <summary>
        /// Deactivate the specified customer
        /// </summary>
        /// <param name="CustomerName">Name of the customer</param> 
        public void DeActivateCustomer(string CustomerName)
        {
            FetchDataFromServer("DeActivateCustomer", string.Format("&From=0&ResultSize=1&CustomerName={0}", Uri.EscapeDataString(CustomerName)));
        }

        /// <summary>
        /// Deletes the customer
        /// </summary>
        /// <param name="CustomerName">Name of the customer</param> 
        /// <param name="Recursive">Recursively remove</param>
        public void DeleteCustomer(string CustomerName, bool Recursive)
        {
            FetchDataFromServer("DeleteCustomer", string.Format("&From=0&ResultSize=1&CustomerName={0}&DeleteAllSubGroups={1}", Uri.EscapeDataString(CustomerName), Recursive ? 1 : 0));
        }

        /// <summary>
        /// Enables the web access for the customer
        /// </summary> 
        /// <param name="CustomerName">Name of the customer</param>
        /// <param name="Username">Desired username</param>
        /// <param name="Password">Desired password</param>
        public void EnableCustomerWebAccess(string CustomerName, string Username, string Password)
        {
            FetchDataFromServer("EnableCustomerWebAccess", string.Format("&From=0&ResultSize=1&CustomerName={0}&WebUserName={1}&WebPassword={2}", Uri.EscapeDataString(CustomerName), Uri.EscapeDataString(Username), Uri.EscapeDataString(Password)));
        }

        /// <summary>
        /// Updates the web access for the customer
        /// </summary> 
        /// <param name="CustomerName">Name of the customer</param>
        /// <param name="Username">Desired username</param>
        /// <param name="Password">Desired password</param>
        public void UpdateCustomerPassword(string CustomerName, string Username, string Password)
        {
            FetchDataFromServer("UpdateCustomerPassword", string.Format("&From=0&ResultSize=1&CustomerName={0}&WebUserName={1}&WebPassword={2}", Uri.EscapeDataString(CustomerName), Uri.EscapeDataString(Username), Uri.EscapeDataString(Password)));
        }

        /// <summary>
        /// Disables the web access for the customer
        /// </summary> 
        /// <param name="CustomerName">Name of the customer</param>
        public void DisableCustomerWebAccess(string CustomerName)
        {
            FetchDataFromServer("DisableCustomerWebAccess", string.Format("&From=0&ResultSize=1&CustomerName={0}", Uri.EscapeDataString(CustomerName)));
        }
        #endregion Customer

        #region Client
        /// <summary>
        /// Returns a count number of clients starting with startIndex
        /// </summary>
        /// <param name="startIndex">Index to start at</param>
        /// <param name="count">Number of clients to get</param>
        /// <param name="CustomerName">Name of customer context</param>
        /// <returns>List of clients</returns>
        public List<Client> GetClientList(int StartIndex, int Count, string CustomerName)
        {
            List<Client> list = new List<Client>();

            string answer = FetchDataFromServer("ListClients", string.Format("&From={0}&ResultSize={1}&CustomerName={2}", StartIndex, Count, Uri.EscapeDataString(CustomerName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 2, "/StoreGrid/GroupConfiguration/ListGroup/Group");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Client Res = new Client();
                Res.ID = items[i, 0];
                Res.Name = items[i, 1];

                list.Add(Res);
            }
            return list;
        }
        /// <summary>
        /// Gets the details of the supplied client
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        /// <returns>Client</returns> 
        public ClientDetails GetClientDetails(string ClientName)
        {
            string answer = FetchDataFromServer("GetClientData", string.Format("&From=0&ResultSize=1&ClientName={0}", Uri.EscapeDataString(ClientName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 38, "/StoreGrid/GroupConfiguration/Group");

            if (items.GetLength(0) != 1) return null;

            ClientDetails Res = new ClientDetails();
            Res.ID = items[0, 0];
            Res.Name = items[0, 1];
            Res.Email = items[0, 11];
            Res.Address = items[0, 12].Replace("%20", " ");
            Res.City = items[0, 13];
            Res.Phone = items[0, 14];
            Res.Fax = items[0, 15];
            Res.BackupSpaceUsed = ParseLong(items[0, 18]);
            Res.BandwidthUsed = ParseLong(items[0, 21]);
            Res.Notes = items[0, 24];
            Res.Status = int.Parse(items[0, 25]);
            Res.BackupLocation = items[0, 26];
            Res.BackupSpaceAllotted = ParseLong(items[0, 27]);

            if (items[0, 32] == "0")
                Res.WebAccess = false;
            else
                Res.WebAccess = true;

            Res.Username = items[0, 33];

            if (items[0, 35] == "0")
                Res.Trial = false;
            else
                Res.Trial = true;

            return Res;
        }

        /// <summary>
        /// Enables the specified client
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        public void ActivateClient(string ClientName)
        {
            FetchDataFromServer("ActivateClient", string.Format("&From=0&ResultSize=1&ClientName={0}", Uri.EscapeDataString(ClientName)));
        }

        /// <summary>
        /// Deactivate the specified client
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        public void DeActivateClient(string ClientName)
        {
            FetchDataFromServer("DeActivateClient", string.Format("&From=0&ResultSize=1&ClientName={0}", Uri.EscapeDataString(ClientName)));
        }

        /// <summary>
        /// Deletes the client
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        public void DeleteClient(string ClientName)
        {
            FetchDataFromServer("DeleteClient", string.Format("&From=0&ResultSize=1&ClientName={0}", Uri.EscapeDataString(ClientName)));
        }

        /// <summary>
        /// Enables the web access for the client
        /// </summary> 
        /// <param name="ClientName">Name of the client</param>
        /// <param name="Password">Desired password</param>
        public void EnableClientWebAccess(string ClientName, string Password)
        {
            FetchDataFromServer("EnableClientWebAccess", string.Format("&From=0&ResultSize=1&ClientName={0}&WebPassword={1}", Uri.EscapeDataString(ClientName), Uri.EscapeDataString(Password)));
        }

        /// <summary>
        /// Updates the web access for the client
        /// </summary> 
        /// <param name="ClientName">Name of the client</param>
        /// <param name="Password">Desired password</param>
        public void UpdateClientWebAccessPassword(string ClientName, string Password)
        {
            FetchDataFromServer("UpdateClientPassword", string.Format("&From=0&ResultSize=1&ClientName={0}&WebPassword={1}", Uri.EscapeDataString(ClientName), Uri.EscapeDataString(Password)));
        }

        /// <summary>
        /// Disables the web access for the client
        /// </summary> 
        /// <param name="ClientName">Name of the client</param>
        public void DisableClientWebAccess(string ClientName)
        {
            FetchDataFromServer("DisableClientWebAccess", string.Format("&From=0&ResultSize=1&ClientName={0}", Uri.EscapeDataString(ClientName)));
        }

        /// <summary>
        /// Upgrades the trial client to a paid client
        /// </summary> 
        /// <param name="ClientName">Name of the client</param>
        public void UpgradeToPaidClient(string ClientName)
        {
            FetchDataFromServer("UpgradeToPaidClient", string.Format("&From=0&ResultSize=1&ClientName={0}", Uri.EscapeDataString(ClientName)));
        }
        #endregion Client

        #region Backup
        /// <summary>
        /// Returns a count number of backups starting with startIndex
        /// </summary>
        /// <param name="startIndex">Index to start at</param>
        /// <param name="count">Number of backups to get</param>
        /// <param name="ClientName">Name of client context</param>
        /// <returns>List of backups</returns>
        public List<Backup> GetBackupList(int StartIndex, int Count, string ClientName)
        {
            List<Backup> list = new List<Backup>();

            string answer = FetchDataFromServer("ListBackups", string.Format("&From={0}&ResultSize={1}&ClientName={2}", StartIndex, Count, Uri.EscapeDataString(ClientName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 2, "/StoreGrid/GroupConfiguration/ListGroup/Group");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Backup Res = new Backup();
                Res.ID = items[i, 0];
                Res.Name = items[i, 1];

                list.Add(Res);
            }
            return list;
        }
        /// <summary>
        /// Gets the details of the supplied backup
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        /// <param name="BackupName">Name of the backup</param> 
        /// <returns>Backup</returns> 
        public BackupDetails GetBackupDetails(string ClientName, string BackupName)
        {
            string answer = FetchDataFromServer("GetBackupData", string.Format("&From=0&ResultSize=1&ClientName={0}&BackupName={1}", Uri.EscapeDataString(ClientName), Uri.EscapeDataString(BackupName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 24, "/StoreGrid/GroupConfiguration/Group");

            if (items.GetLength(0) != 1) return null;

            BackupDetails Res = new BackupDetails();
            Res.ID = items[0, 0];
            Res.Name = items[0, 1];
            Res.ClientName = items[0, 3];
            Res.ClientID = int.Parse(items[0, 5]);
            Res.Status = int.Parse(items[0, 8]);
            Res.Location = items[0, 9];
            Res.SpaceUsed = ParseLong(items[0, 10]);
            Res.BandwidthUsed = ParseLong(items[0, 13]);

            Res.BackupStartTime = ParseTimestamp(double.Parse(items[0, 16]));
            Res.BackupEndTime = ParseTimestamp(double.Parse(items[0, 15]));
            Res.LastConnectedTime = ParseTimestamp(double.Parse(items[0, 17]));

            Res.FullBackupCount = int.Parse(items[0, 18]);
            Res.IncrementalBackupCount = int.Parse(items[0, 19]);
            Res.ProtectedFilesCount = int.Parse(items[0, 20]);
            Res.SkippedFilesCount = int.Parse(items[0, 21]);

            Res.BackupStatus = int.Parse(items[0, 22]);
            Res.ReplicationStatus = int.Parse(items[0, 23]);

            return Res;
        }

        /// <summary>
        /// Enables the specified backup
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        /// <param name="BackupName">Name of the backup</param> 
        public void ActivateBackup(string BackupID, string BackupName, string ClientID, string ClientName)
        {
            FetchDataFromServer("ActivateBackup", string.Format("&From=0&ResultSize=1&groupID={0}&BackupName={1}&clientGroupID={2}&ClientName={3}", BackupID, Uri.EscapeDataString(BackupName), ClientID, Uri.EscapeDataString(ClientName)));
        }

        /// <summary>
        /// Deactivate the specified backup
        /// </summary>
        /// <param name="ClientName">Name of the client</param> 
        /// <param name="BackupName">Name of the backup</param>
        public void DeActivateBackup(string BackupID, string BackupName, string ClientID, string ClientName)
        {
            FetchDataFromServer("DeActivateBackup", string.Format("&From=0&ResultSize=1&groupID={0}&BackupName={1}&clientGroupID={2}&ClientName={3}", BackupID, Uri.EscapeDataString(BackupName), ClientID, Uri.EscapeDataString(ClientName)));
        }
        #endregion Backup

        #region Alarms
        /// <summary>
        /// Returns a list of alarms
        /// </summary>
        /// <param name="StartIndex">Index to start at</param>
        /// <param name="Count">Number of alarms to get</param>
        /// <param name="Critical">Critical Alarm</param>
        /// <param name="Major">Major Alarm</param>
        /// <param name="Minor">Minor Alarm</param>
        /// <param name="Warning">Warning Alarm</param>
        /// <returns>List of alarms</returns>
        public List<Alarm> GetLatestAlarms(int StartIndex, int Count, int Critical, int Major, int Minor, int Warning)
        {
            List<Alarm> list = new List<Alarm>();

            string answer = FetchDataFromServer("GetRecentAlarms", string.Format("&From={0}&ResultSize={1}&IncludeCriticalStatus={2}&IncludeMajorStatus={3}&IncludeMinorStatus={4}&IncludeWarningStatus={5}", StartIndex, Count, Critical, Major, Minor, Warning));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 11, "/StoreGrid/AlarmsDetails/Alarm");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Alarm Res = new Alarm();
                Res.ID = items[i, 0];
                Res.Severity = items[i, 1];
                Res.Responsible = items[i, 7];
                Res.ProcessedJob = items[i, 8];
                
                list.Add(Res);
            }
            return list;
        }

        /// <summary>
        /// Returns a list of alarms respective to the supplied reseller.
        /// </summary>
        /// <param name="StartIndex">Index to start at</param>
        /// <param name="Count">Number of alarms to get</param>
        /// <param name="Critical">Critical Alarm</param>
        /// <param name="Major">Major Alarm</param>
        /// <param name="Minor">Minor Alarm</param>
        /// <param name="Warning">Warning Alarm</param>
        /// <param name="ResellerName">Name of reseller context</param>
        /// <returns>List of alarms</returns>
        public List<Alarm> GetResellerAlarms(int StartIndex, int Count, int Critical, int Major, int Minor, int Warning, string ResellerName)
        {
            List<Alarm> list = new List<Alarm>();

            string answer = FetchDataFromServer("GetResellerAlarms", string.Format("&From={0}&ResultSize={1}&IncludeCriticalStatus={2}&IncludeMajorStatus={3}&IncludeMinorStatus={4}&IncludeWarningStatus={5}&ResellerName={6}", StartIndex, Count, Critical, Major, Minor, Warning, Uri.EscapeDataString(ResellerName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 11, "/StoreGrid/AlarmsDetails/Alarm");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Alarm Res = new Alarm();
                Res.ID = items[i, 0];
                Res.Severity = items[i, 1];
                Res.Responsible = items[i, 7];
                Res.ProcessedJob = items[i, 8];

                list.Add(Res);
            }
            return list;
        }

        /// <summary>
        /// Returns a list of alarms respective to the supplied customer.
        /// </summary>
        /// <param name="StartIndex">Index to start at</param>
        /// <param name="Count">Number of alarms to get</param>
        /// <param name="Critical">Critical Alarm</param>
        /// <param name="Major">Major Alarm</param>
        /// <param name="Minor">Minor Alarm</param>
        /// <param name="Warning">Warning Alarm</param>
        /// <param name="CustomerName">Name of customer context</param>
        /// <returns>List of alarms</returns>
        public List<Alarm> GetCustomerAlarms(int StartIndex, int Count, int Critical, int Major, int Minor, int Warning, string CustomerName)
        {
            List<Alarm> list = new List<Alarm>();

            string answer = FetchDataFromServer("GetCustomerAlarms", string.Format("&From={0}&ResultSize={1}&IncludeCriticalStatus={2}&IncludeMajorStatus={3}&IncludeMinorStatus={4}&IncludeWarningStatus={5}&CustomerName={6}", StartIndex, Count, Critical, Major, Minor, Warning, Uri.EscapeDataString(CustomerName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 11, "/StoreGrid/AlarmsDetails/Alarm");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Alarm Res = new Alarm();
                Res.ID = items[i, 0];
                Res.Severity = items[i, 1];
                Res.Responsible = items[i, 7];
                Res.ProcessedJob = items[i, 8];

                list.Add(Res);
            }
            return list;
        }

        /// <summary>
        /// Returns a list of alarms respective to the supplied client.
        /// </summary>
        /// <param name="StartIndex">Index to start at</param>
        /// <param name="Count">Number of alarms to get</param>
        /// <param name="Critical">Critical Alarm</param>
        /// <param name="Major">Major Alarm</param>
        /// <param name="Minor">Minor Alarm</param>
        /// <param name="Warning">Warning Alarm</param>
        /// <param name="ClientName">Name of client context</param>
        /// <returns>List of alarms</returns>
        public List<Alarm> GetClientAlarms(int StartIndex, int Count, int Critical, int Major, int Minor, int Warning, string ClientName)
        {
            List<Alarm> list = new List<Alarm>();

            string answer = FetchDataFromServer("GetClientAlarms", string.Format("&From={0}&ResultSize={1}&IncludeCriticalStatus={2}&IncludeMajorStatus={3}&IncludeMinorStatus={4}&IncludeWarningStatus={5}&ClientName={6}", StartIndex, Count, Critical, Major, Minor, Warning, Uri.EscapeDataString(ClientName)));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 11, "/StoreGrid/AlarmsDetails/Alarm");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Alarm Res = new Alarm();
                Res.ID = items[i, 0];
                Res.Severity = items[i, 1];
                Res.Responsible = items[i, 7];
                Res.ProcessedJob = items[i, 8];

                list.Add(Res);
            }
            return list;
        }

        /// <summary>
        /// Returns a list of events for the supplied Alarm
        /// </summary>
        /// <param name="StartIndex">Index to start at</param>
        /// <param name="Count">Number of events to get</param>
        /// <param name="AlarmID">ID of alarm context</param>
        /// <returns>List of events</returns>
        public List<Event> GetEventsForAlarm(int StartIndex, int Count, int AlarmID)
        {
            List<Event> list = new List<Event>();

            string answer = FetchDataFromServer("ListEventsForAlarms", string.Format("&From={0}&ResultSize={1}&AlarmID={2}", StartIndex, Count, AlarmID));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 10, "/StoreGrid/Event");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Event Res = new Event();
                Res.ID = items[i, 0];
                Res.Severity = items[i, 1];
                Res.Responsible = items[i, 7];
                Res.ProcessedJob = items[i, 8];

                list.Add(Res);
            }
            return list;
        }

        /// <summary>
        /// Gets the details of the supplied alarm ID
        /// </summary>
        /// <param name="AlarmID">ID of the alarm</param> 
        /// <returns>Alarm</returns>
        public AlarmDetails GetAlarmDetails(string AlarmID)
        {
            string answer = FetchDataFromServer("GetAlarmInformation", string.Format("&From=0&ResultSize=1&AlarmID={0}", AlarmID));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 11, "/StoreGrid/AlarmsDetails/Alarm");

            if (items.GetLength(0) != 1) return null;

            AlarmDetails Res = new AlarmDetails();
            Res.ID = items[0, 0];
            Res.Severity = items[0, 1];
            Res.Source = items[0, 2];
            if (items[0, 3] != string.Empty)
                Res.RaisedTime = ParseTimestamp(double.Parse(items[0, 3]));
            Res.UpdatedTime = ParseTimestamp(double.Parse(items[0, 4]));
            Res.Module = items[0, 5];
            Res.Message = items[0, 6].Replace('\t', '\n');
            Res.Responsible = items[0, 7];
            Res.ProcessedJob = items[0, 8];
            Res.Occurrences = int.Parse(items[0, 9]);
            Res.Status = int.Parse(items[0, 10]);

            return Res;
        }

        /// <summary>
        /// Acknowledge the supplied alarm ID
        /// </summary>
        /// <param name="AlarmID">ID of the alarm</param> 
        /// <param name="Note">Note to add</param> 
        public void AcknowledgeAlarm(string AlarmID, string Note)
        {
            FetchDataFromServer("AcknowledgeAlarm", string.Format("&From=0&ResultSize=1&AlarmID={0}&AckNote={1}", AlarmID, Uri.EscapeDataString(Note)));
        }

        /// <summary>
        /// Annotate the supplied alarm ID
        /// </summary>
        /// <param name="AlarmID">ID of the alarm</param> 
        /// <param name="Comment">Note to add</param> 
        public void AnnotateAlarm(string AlarmID, string Comment)
        {
            FetchDataFromServer("AnnotateAlarm", string.Format("&From=0&ResultSize=1&AlarmID={0}&Comment={1}", AlarmID, Uri.EscapeDataString(Comment)));
        }

        /// <summary>
        /// Clear the supplied alarm ID
        /// </summary>
        /// <param name="AlarmID">ID of the alarm</param> 
        /// <param name="Note">Note to add</param> 
        public void ClearAlarm(string AlarmID, string Note)
        {
            FetchDataFromServer("ClearAlarm", string.Format("&From=0&ResultSize=1&AlarmID={0}&ClearNote={1}", AlarmID, Uri.EscapeDataString(Note)));
        }

        public void ClearAllAlarms(string Note)
        {
            FetchDataFromServer("ClearAllAlarm", string.Format("&From=0&ResultSize=100&ClearNote={0}", Uri.EscapeDataString(Note)));
        }
        #endregion Alarms

        #region Events
        /// <summary>
        /// Returns a list of events
        /// </summary>
        /// <param name="StartIndex">Index to start at</param>
        /// <param name="Count">Number of alarms to get</param>
        /// <param name="Critical">Critical Alarm</param>
        /// <param name="Major">Major Alarm</param>
        /// <param name="Minor">Minor Alarm</param>
        /// <param name="Warning">Warning Alarm</param>
        /// <param name="Information">Information Event</param>
        /// <returns>List of events</returns>
        public List<Event> GetLatestEvents(int StartIndex, int Count, int Critical, int Major, int Minor, int Warning, int Information)
        {
            List<Event> list = new List<Event>();

            string answer = FetchDataFromServer("GetRecentEvents", string.Format("&From={0}&ResultSize={1}&IncludeCriticalStatus={2}&IncludeMajorStatus={3}&IncludeMinorStatus={4}&IncludeWarningStatus={5}&IncludeInformationStatus={6}", StartIndex, Count, Critical, Major, Minor, Warning, Information));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 10, "/StoreGrid/EventDetails/Event");

            for (int i = 0; i < items.GetLength(0); i++)
            {
                Event Res = new Event();
                Res.ID = items[i, 0];
                Res.Severity = items[i, 1];
                Res.Responsible = items[i, 7];
                Res.ProcessedJob = items[i, 8];

                list.Add(Res);
            }
            return list;
        }

        /// <summary>
        /// Gets the details of the supplied event ID
        /// </summary>
        /// <param name="EventID">ID of the event</param> 
        /// <returns>Event</returns>
        public EventDetails GetEventDetails(string EventID)
        {
            string answer = FetchDataFromServer("GetEventInformation", string.Format("&From=0&ResultSize=1&EventID={0}", EventID));
            string[,] items = ParseXmlAttributes(answer.Replace(Environment.NewLine, ""), 10, "/StoreGrid/EventDetails/Event");

            if (items.GetLength(0) != 1) return null;

            EventDetails Res = new EventDetails();
            Res.ID = items[0, 0];
            Res.Severity = items[0, 1];
            Res.Source = items[0, 2];
            if (items[0, 3] != string.Empty)
                Res.RaisedTime = ParseTimestamp(double.Parse(items[0, 3]));
            Res.UpdatedTime = ParseTimestamp(double.Parse(items[0, 4]));
            Res.Module = items[0, 5];
            Res.Message = items[0, 6].Replace('\t', '\n');
            Res.Responsible = items[0, 7];
            Res.ProcessedJob = items[0, 8];
            Res.Occurrences = int.Parse(items[0, 9]);

            return Res;
        }

        #endregion Events
    }
}
