/*
 * A detailed entity that also records whether it is a trial.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types {
    internal class ClientDetails : DetailedEntity {
        public bool Trial;
    }
}
