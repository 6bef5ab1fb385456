/*
 * Lets objects react to a day starting; Do_Loop notifies each given instance in argument order.
 */
namespace SELTAVEL
{
    public interface IStartOfDay
    {
        void On_StartOfDay(int day);

        public static void Do_Loop(int day, params IStartOfDay[] instances)
        {
            foreach (IStartOfDay instance in instances)
            {
                instance.On_StartOfDay(day);
            }
        }
    }
}
