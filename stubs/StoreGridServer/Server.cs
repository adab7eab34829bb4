// Stand-in for a StoreGrid backup server's web service (POST /sgwebservice.php), which cannot be had here. Written
// from the plug-in's ServerConnection and BaseConnection alone: it checks the request's user and signature, keeps
// resellers > customers > clients > backups, alarms and events in memory (read at start from a data file), answers
// each Action at the XPath and attribute positions that the plug-in reads, and applies its commands. HTTP only.
// Usage: mono StoreGridServer.exe <port> [data file]   (default data: storegrid-data.xml beside it)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StoreGridServer
{
    public class Server
    {
        private static readonly string[] ListLayout = { "ID", "Name" };
        private static readonly string[] ResellerLayout = Layout(41, "0:ID 1:Name 16:Email 17:Address 18:City 19:Phone 20:Fax 23:SpaceUsed 26:BandwidthUsed 29:Notes 31:Status 32:BackupLocation 33:SpaceAllotted 37:WebAccess 38:WebUserName");
        private static readonly string[] CustomerLayout = Layout(37, "0:ID 1:Name 12:Email 13:Address 14:City 15:Phone 16:Fax 19:SpaceUsed 22:BandwidthUsed 25:Notes 27:Status 28:BackupLocation 29:SpaceAllotted 33:WebAccess 34:WebUserName");
        private static readonly string[] ClientLayout = Layout(38, "0:ID 1:Name 11:Email 12:Address 13:City 14:Phone 15:Fax 18:SpaceUsed 21:BandwidthUsed 24:Notes 25:Status 26:BackupLocation 27:SpaceAllotted 32:WebAccess 33:WebUserName 35:Trial");
        private static readonly string[] BackupLayout = Layout(24, "0:ID 1:Name 3:ClientName 5:ClientID 8:Status 9:Location 10:SpaceUsed 13:BandwidthUsed 15:EndTime 16:StartTime 17:LastConnectedTime 18:FullBackups 19:IncrementalBackups 20:ProtectedFiles 21:SkippedFiles 22:BackupStatus 23:ReplicationStatus");
        private static readonly string[] EventLayout = { "ID", "Severity", "Source", "RaisedTime", "UpdatedTime", "Module", "Message", "Responsible", "ProcessedJob", "Occurrences" };
        private static readonly string[] AlarmLayout = EventLayout.Concat(new[] { "Status" }).ToArray();

        private readonly XDocument data;
        private readonly HttpListener listener = new HttpListener();

        public Server(string dataFile)
        {
            data = XDocument.Load(dataFile);
        }

        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "storegrid-data.xml"));
            server.Start(int.Parse(args[0]));
            Console.WriteLine("StoreGrid stand-in listening on http://127.0.0.1:{0}/sgwebservice.php", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // The plug-in's form fields, their values URL-encoded.
                var fields = new NameValueCollection();
                foreach (var field in new StreamReader(context.Request.InputStream).ReadToEnd().Split('&').Where(f => f.Contains("=")))
                {
                    fields[field.Remove(field.IndexOf('='))] = WebUtility.UrlDecode(field.Substring(field.IndexOf('=') + 1));
                }
                if (context.Request.Url.AbsolutePath != "/sgwebservice.php")
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    try
                    {
                        var answer = Encoding.UTF8.GetBytes(Answer(fields).ToString());
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        context.Response.StatusCode = 500;
                    }
                }
                context.Response.Close();
            }
        }

        private XElement Answer(NameValueCollection p)
        {
            if (!Signed(p))
            {
                return new XElement("StoreGrid");
            }
            var action = p["Action"];
            switch (action)
            {
                case "ListResellers": return Answer("GroupConfiguration/ListGroup/Group", Page(data.Root.Elements("Reseller"), p), ListLayout);
                case "ListCustomers": return Answer("GroupConfiguration/ListGroup/Group", Page(Named("Reseller", p).Elements("Customer"), p), ListLayout);
                case "ListClients": return Answer("GroupConfiguration/ListGroup/Group", Page(Named("Customer", p).Elements("Client"), p), ListLayout);
                case "ListBackups": return Answer("GroupConfiguration/ListGroup/Group", Page(Named("Client", p).Elements("Backup"), p), ListLayout);
                case "GetResellerData": return Answer("GroupConfiguration/Group", Named("Reseller", p), ResellerLayout);
                case "GetCustomerData": return Answer("GroupConfiguration/Group", Named("Customer", p), CustomerLayout);
                case "GetClientData": return Answer("GroupConfiguration/Group", Named("Client", p), ClientLayout);
                case "GetBackupData": return Answer("GroupConfiguration/Group", Named("Client", p).Elements("Backup").Where(b => (string)b.Attribute("Name") == p["BackupName"]), BackupLayout);
                case "GetRecentAlarms": return Answer("AlarmsDetails/Alarm", Recent(data.Descendants("Alarm"), p), AlarmLayout);
                case "GetResellerAlarms": return Answer("AlarmsDetails/Alarm", Recent(Named("Reseller", p).Descendants("Alarm"), p), AlarmLayout);
                case "GetCustomerAlarms": return Answer("AlarmsDetails/Alarm", Recent(Named("Customer", p).Descendants("Alarm"), p), AlarmLayout);
                case "GetClientAlarms": return Answer("AlarmsDetails/Alarm", Recent(Named("Client", p).Descendants("Alarm"), p), AlarmLayout);
                case "GetAlarmInformation": return Answer("AlarmsDetails/Alarm", WithID("Alarm", p["AlarmID"]), AlarmLayout);
                case "GetRecentEvents": return Answer("EventDetails/Event", Recent(data.Descendants("Event"), p), EventLayout);
                case "GetEventInformation": return Answer("EventDetails/Event", WithID("Event", p["EventID"]), EventLayout);
                case "ListEventsForAlarms":
                    var events = data.Descendants("Event").Where(e => (string)e.Attribute("AlarmID") == p["AlarmID"]);
                    return Answer("Event", Page(events.OrderByDescending(e => (int)e.Attribute("ID")), p), EventLayout);
                case "ActivateReseller":
                case "ActivateCustomer":
                case "ActivateClient":
                    Set(Named(action.Substring("Activate".Length), p), "Status", "1");
                    break;
                case "DeActivateReseller":
                case "DeActivateCustomer":
                case "DeActivateClient":
                    Set(Named(action.Substring("DeActivate".Length), p), "Status", "0");
                    break;
                case "DeleteReseller":
                case "DeleteCustomer":
                case "DeleteClient":
                    // With DeleteAllSubGroups=0 a reseller or customer that still holds customers or clients is kept.
                    Named(action.Substring("Delete".Length), p).Where(e => p["DeleteAllSubGroups"] != "0" || !e.Elements("Customer").Concat(e.Elements("Client")).Any()).Remove();
                    break;
                case "DisableResellerWebAccess":
                case "DisableCustomerWebAccess":
                case "DisableClientWebAccess":
                    Set(Named(action.Substring("Disable".Length).Replace("WebAccess", ""), p), "WebAccess", "0");
                    break;
                case "UpgradeToPaidClient":
                    Set(Named("Client", p), "Trial", "0");
                    break;
                case "ActivateBackup":
                case "DeActivateBackup":
                    var backups = WithID("Client", p["clientGroupID"]).Elements("Backup").Where(b => (string)b.Attribute("ID") == p["groupID"]);
                    Set(backups, "Status", action == "ActivateBackup" ? "1" : "0");
                    break;
                case "AcknowledgeAlarm":
                    Set(WithID("Alarm", p["AlarmID"]), "Status", "1");
                    break;
                case "AnnotateAlarm":
                    foreach (var alarm in WithID("Alarm", p["AlarmID"]))
                    {
                        alarm.SetAttributeValue("Message", (string)alarm.Attribute("Message") + "\t" + p["Comment"]);
                    }
                    break;
                case "ClearAlarm":
                    WithID("Alarm", p["AlarmID"]).Remove();
                    break;
                case "ClearAllAlarm":
                    data.Descendants("Alarm").Remove();
                    break;
            }
            return new XElement("StoreGrid");
        }

        // The request is signed with HMAC-SHA1 of its Action, keyed by MD5(password) and its LoginTime.
        private bool Signed(NameValueCollection p)
        {
            using (var md5 = MD5.Create())
            {
                var key = Hex(md5.ComputeHash(Encoding.UTF8.GetBytes((string)data.Root.Attribute("Password")))) + p["LoginTime"];
                using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                {
                    return p["UserName"] == (string)data.Root.Attribute("UserName") && p["Action"] != null &&
                           p["Signature1"] == Hex(hmac.ComputeHash(Encoding.ASCII.GetBytes(p["Action"])));
                }
            }
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        private IEnumerable<XElement> Named(string kind, NameValueCollection p)
        {
            return data.Descendants(kind).Where(e => (string)e.Attribute("Name") == p[kind + "Name"]).ToList();
        }

        private IEnumerable<XElement> WithID(string kind, string id)
        {
            return data.Descendants(kind).Where(e => (string)e.Attribute("ID") == id).ToList();
        }

        private static void Set(IEnumerable<XElement> entities, string attribute, string value)
        {
            foreach (var entity in entities)
            {
                entity.SetAttributeValue(attribute, value);
            }
        }

        // Alarms and events of the severities asked for, newest first.
        private static IEnumerable<XElement> Recent(IEnumerable<XElement> items, NameValueCollection p)
        {
            return Page(items.Where(e => p["Include" + e.Attribute("Severity").Value + "Status"] == "1").OrderByDescending(e => (int)e.Attribute("ID")), p);
        }

        // A page holds the items from From up to, not including, ResultSize.
        private static IEnumerable<XElement> Page(IEnumerable<XElement> items, NameValueCollection p)
        {
            return items.Skip(int.Parse(p["From"])).Take(int.Parse(p["ResultSize"]) - int.Parse(p["From"]));
        }

        private static XElement Answer(string path, IEnumerable<XElement> entities, string[] layout)
        {
            var names = path.Split('/');
            object content = entities.Select(e => new XElement(names.Last(), layout.Select((field, i) => new XAttribute(field ?? "Unused" + i, Value(e, field))))).ToList();
            for (int i = names.Length - 2; i >= 0; i--)
            {
                content = new XElement(names[i], content);
            }
            return new XElement("StoreGrid", content);
        }

        private static string Value(XElement entity, string field)
        {
            if (field == null) return "";
            if (field == "Address") return ((string)entity.Attribute(field)).Replace(" ", "%20");
            if (field.StartsWith("Client") && entity.Name == "Backup") return Value(entity.Parent, field.Substring("Client".Length));
            return (string)entity.Attribute(field) ?? "";
        }

        private static string[] Layout(int count, string positions)
        {
            var layout = new string[count];
            foreach (var position in positions.Split(' '))
            {
                layout[int.Parse(position.Remove(position.IndexOf(':')))] = position.Substring(position.IndexOf(':') + 1);
            }
            return layout;
        }
    }
}
