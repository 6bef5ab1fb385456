/*
 * Contract for objects that can destroy themselves on request.
 */
namespace SELTAVEL
{
    public interface IDestructable
    {
        // Self Destructable
        public void Do_SelfDestruct();
    }
}
