// Stand-in for the monitoring agent's plug-in library (MM.Monitor.Client), which no registry serves.
// It holds only what the plug-ins in this repository override and call; the host (stubs/Agent, or a
// test) fills Settings, CanSendNotifications and ComputerInfo, and listens to Traced and NotificationSent.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MM.Monitor.Client
{
    public abstract class ClientPlugin
    {
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public readonly ComputerInfo ComputerInfo = new ComputerInfo();
        public bool CanSendNotifications { get; set; }
        public event Action<string> Traced;
        public event Action<string, NotificationPriority> NotificationSent;

        public abstract string GetPluginName();
        public abstract string GetPluginDescription();
        public abstract Version GetMinimumRequiredAgentVersion();
        public abstract Groups GetAdditionalComputerDetails();
        public abstract Groups GetPageDetails(int pageId);
        public virtual void CommandReceived(int commandId) { }
        public virtual void PageCommandReceived(int pageId, int commandId) { }
        public virtual void PluginDataCheck() { }
        public virtual Form GetConfigurationForm() { return null; }
        public virtual void PluginLoaded() { }

        public string GetValueForKey(string key)
        {
            string value;
            return Settings.TryGetValue(key, out value) ? value : null;
        }

        public void SetValueForKey(string key, string value)
        {
            Settings[key] = value;
        }

        public ComputerInfo GetComputerInfo()
        {
            return ComputerInfo;
        }

        protected void Trace(string message)
        {
            if (Traced != null) Traced(message);
        }

        protected void SendNotificationToAllDevices(string message, NotificationPriority priority)
        {
            if (NotificationSent != null) NotificationSent(message, priority);
        }
    }

    public class ComputerInfo
    {
        public bool InMaintenanceMode { get; set; }
    }

    public enum NotificationPriority { MEDIUM }

    public class Version
    {
        public readonly int Major, Minor, Build;

        public Version(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }
    }

    public class Groups : List<Group> { }

    public class Group
    {
        public readonly string Title;
        public readonly List<Item> Items = new List<Item>();

        public Group() { }

        public Group(string title)
        {
            Title = title;
        }
    }

    public abstract class Item
    {
        public readonly string Title;

        protected Item(string title)
        {
            Title = title;
        }
    }

    public class SimpleItem : Item
    {
        public readonly string Value;

        public SimpleItem(string title, string value) : base(title)
        {
            Value = value;
        }
    }

    public class PageItem : Item
    {
        public readonly int PageId;
        public readonly string Subtitle;

        public PageItem(int pageId, string title, string subtitle = null) : base(title)
        {
            PageId = pageId;
            Subtitle = subtitle;
        }
    }

    public class CommandItem : Item
    {
        public readonly int CommandId;

        public CommandItem(int commandId, string title) : base(title)
        {
            CommandId = commandId;
        }
    }
}
