namespace MelviRia.VembuStoreGridPlugin
{
    #region C# Libraries
    #endregion

    internal enum CommandID : int
    {
        #region 10-19 Everything else
            CLEAR_CACHE = 10
        #endregion
    }
}
