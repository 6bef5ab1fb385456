/*
 * Contract for objects that expose a single parameterless Recycle method.
 */
namespace MiriNor
{
    public interface IRecyclable
    {
        void Recycle();
    }
}
