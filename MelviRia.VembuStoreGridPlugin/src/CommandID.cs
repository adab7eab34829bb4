/*
 * Defines the plug-in's single command id, CLEAR_CACHE, numbered 10.
 */
namespace MelviRia.VembuStoreGridPlugin
{
    internal enum CommandID : int
    {
        #region Everything else
            CLEAR_CACHE = 10
        #endregion
    }
}
