/*
 * Gives board buildings a context window, which opens a Window_Board set up with this building.
 */
using MiriNor;

namespace SELTAVEL
{
    public class Instance_Board : Instance_Building
    {
        public override bool Get_HasContextWindow()
        {
            return true;
        }
        public override void Do_ShowContextWindow()
        {
           Singleton<WindowManager>.Instance.Do_AddWindow<Window_Board>(false).Do_SetWindow(this);
        }
    }
}
