/*
 * Base record holding an identifier string and a display name.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types {
    internal abstract class Entity {
        public string ID;
        public string Name;
    }
}
