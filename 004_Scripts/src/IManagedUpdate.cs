/*
 * Single-method contract for objects that receive On_ManagedUpdate calls.
 */
namespace MiriNor
{
    public interface IManagedUpdate
    {
        void On_ManagedUpdate();
    }
}
