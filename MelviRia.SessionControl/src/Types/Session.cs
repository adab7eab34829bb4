/*
 * Holds one network session's user name and client computer name (kept in IP), numbering each
 * instance from a static counter that the plugin resets when its session cache wraps.
 */
namespace MelviRia.SessionControl.Types
{
    public class Session
    {
        private static int LastID = 0;

        public string Username;
        public string IP;
        private int ItemID;

        public Session(string Username, string IP)
        {
            this.Username = Username;
            this.IP = IP;

            Session.LastID++;
            this.ItemID = Session.LastID;
        }

        public int ID
        {
            get { return this.ItemID; }
        }

        public static void ResetID()
        {
            Session.LastID = 0;
        }
    }
}
