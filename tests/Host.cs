using System.IO;
using MM.Monitor.Client;

namespace Tests
{
    // Starts a plug-in built beside the tests through the example host, as the agent would.
    internal static class Host
    {
        public static ClientPlugin Start(string dll, params string[] settings)
        {
            return Agent.Program.Start(Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), dll), settings);
        }
    }
}
