/*
 * A concrete UIController whose mount, unmount and data-binding hooks all have empty bodies.
 */
using System;
using SELTAVEL.UI;

namespace SELTAVEL.UI
{
    [Serializable]
    public class HomeController : UIController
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
