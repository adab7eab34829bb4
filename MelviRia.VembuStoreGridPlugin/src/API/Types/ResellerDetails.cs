/*
 * Gives reseller details their own type, with every member inherited from DetailedEntity.
 */
namespace MelviRia.VembuStoreGridPlugin.API.Types
{
    internal class ResellerDetails : DetailedEntity
    {
    }
}
