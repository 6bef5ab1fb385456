/*
 * Opens the building window for a house through the shared base setup.
 */
namespace SELTAVEL
{
    public class Window_House : Window_Building
    {
        public void Do_SetWindow(Instance_House house)
        {
            base.Do_SetWindow(house);
        }
    }
}
