/*
 * A UIController subclass whose three required hooks do nothing.
 */
namespace SELTAVEL.UI
{
    public class TabCanvasController : UIController
    {
        protected override void Mounted()
        {
        }

        protected override void Unmounted()
        {
        }

        protected override void SetupDataBindings()
        {
            
        }
    }
}
