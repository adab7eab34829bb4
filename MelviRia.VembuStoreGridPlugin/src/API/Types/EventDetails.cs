/*
 * Extends Event with an event's message, module, source, occurrence count, and raised and updated
 * times, held as public fields.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types
{
    #region C# Libraries
    using System;
    #endregion

    internal class EventDetails : Event
    {
        #region Fields
        public string Message;
        public string Module;
        public int Occurrences;
        public DateTime RaisedTime;
        public string Source;
        public DateTime UpdatedTime;
        #endregion
    }
}
