/*
 * Lets objects react to a day ending; Do_Loop notifies each given instance in argument order.
 */
namespace SELTAVEL
{
    public interface IEndOfDay
    {
        void On_EndOfDay(int day);

        public static void Do_Loop(int day, params IEndOfDay[] instances)
        {
            foreach (IEndOfDay instance in instances)
            {
                instance.On_EndOfDay(day);
            }
        }
    }
}
