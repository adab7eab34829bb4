/*
 * Gives client records their own type, with every member inherited from Entity.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types
{
    internal class Client : Entity
    {
    }
}
