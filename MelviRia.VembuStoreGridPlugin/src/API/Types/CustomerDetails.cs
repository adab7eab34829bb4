/*
 * Gives customer details their own type, with every member inherited from DetailedEntity.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types
{
    internal class CustomerDetails : DetailedEntity
    {
    }
}
