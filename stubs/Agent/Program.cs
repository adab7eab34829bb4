// Example host: a stand-in for the monitoring agent that loads plug-in DLLs. It does the agent's part and no
// more: loads one plug-in, hands it the settings from a file, calls PluginLoaded, then runs one command a line
// from standard input (details, page <id>, command <id>, pagecommand <pageId> <commandId>, check, config) and
// prints what the plug-in answers. Settings the plug-in sets are written back to the file.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MM.Monitor.Client;

namespace Agent
{
    public static class Program
    {
        // Loads the plug-in, hands it its settings (key=value lines) and starts it, as the agent does.
        public static ClientPlugin Start(string path, params string[] settings)
        {
            // A plug-in's own dependencies lie beside it.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            var type = Assembly.LoadFrom(path).GetTypes().First(t => t.IsSubclassOf(typeof(ClientPlugin)) && !t.IsAbstract);
            var plugin = (ClientPlugin)Activator.CreateInstance(type, true);
            foreach (var line in settings.Where(l => l.Contains("=")))
            {
                plugin.Settings[line.Remove(line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            plugin.CanSendNotifications = true;
            plugin.ComputerInfo.InMaintenanceMode = false;
            plugin.PluginLoaded();
            return plugin;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Agent.exe <plug-in DLL> <settings file>");
                return 2;
            }
            var settingsFile = args[1];
            var plugin = Start(args[0], File.Exists(settingsFile) ? File.ReadAllLines(settingsFile) : new string[0]);
            plugin.Traced += message => Console.WriteLine("trace: " + message);
            plugin.NotificationSent += (message, priority) => Console.WriteLine("notification ({0}): {1}", priority, message);
            Console.WriteLine("loaded: {0} - {1}", plugin.GetPluginName(), plugin.GetPluginDescription());

            string input;
            while ((input = Console.ReadLine()) != null)
            {
                var before = Serialize(plugin);
                var words = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "details": Print(plugin.GetAdditionalComputerDetails()); break;
                        case "page": Print(plugin.GetPageDetails(int.Parse(words[1]))); break;
                        case "command": plugin.CommandReceived(int.Parse(words[1])); break;
                        case "pagecommand": plugin.PageCommandReceived(int.Parse(words[1]), int.Parse(words[2])); break;
                        case "check": plugin.PluginDataCheck(); break;
                        case "config": plugin.GetConfigurationForm().ShowDialog(); break;
                        default: Console.WriteLine("unknown command: " + words[0]); break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e);
                }
                var after = Serialize(plugin);
                if (after != before) File.WriteAllText(settingsFile, after);
            }
            return 0;
        }

        private static string Serialize(ClientPlugin plugin)
        {
            return string.Concat(plugin.Settings.Select(s => s.Key + "=" + s.Value + Environment.NewLine));
        }

        private static void Print(Groups groups)
        {
            foreach (var group in groups)
            {
                Console.WriteLine("== {0} ==", group.Title);
                foreach (var item in group.Items)
                {
                    var simple = item as SimpleItem;
                    var page = item as PageItem;
                    var command = item as CommandItem;
                    if (simple != null) Console.WriteLine("  {0} {1}", simple.Title, simple.Value);
                    if (page != null) Console.WriteLine("  [page {0}] {1}{2}", page.PageId, page.Title, page.Subtitle == null ? "" : " - " + page.Subtitle);
                    if (command != null) Console.WriteLine("  [command {0}] {1}", command.CommandId, command.Title);
                }
            }
        }
    }
}
