/*
 * Holds one opened file's user, path and lock count as captured at list time, numbering each new
 * instance from a shared static counter that the plugin resets when its opened-files cache wraps.
 */
namespace MelviRia.SessionControl.Types
{
    public class OpenedFile
    {
        private static int LastID = 0;

        public string Username;
        public string Path;
        public int LockCount;
        private int CurrentID;

        public OpenedFile(string Username, string Path, int LockCount)
        {
            this.Username = Username;
            this.Path = Path;
            this.LockCount = LockCount;

            OpenedFile.LastID++;
            this.CurrentID = OpenedFile.LastID;
        }

        public int ID
        {
            get { return this.CurrentID; }
        }

        public static void ResetID()
        {
            OpenedFile.LastID = 0;
        }
    }
}
