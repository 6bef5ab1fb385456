/*
 * Minimal contract exposing only an element count through Get_Count.
 */
namespace MiriNor
{
    public interface IMultiKeyDict
    {
        int Get_Count();
    }
}
