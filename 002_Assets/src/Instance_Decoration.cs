/*
 * A building with no behaviour beyond the base building's.
 */
namespace SELTAVEL
{
    public class Instance_Decoration : Instance_Building
    {
        
    }
}
