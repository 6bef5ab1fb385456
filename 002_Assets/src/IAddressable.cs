/*
 * Contract for objects that report the key of their prefab.
 */
namespace SELTAVEL
{
    public interface IAddressable
    {
        // Addressable
        public string Get_PrefabKey();
    }
}
