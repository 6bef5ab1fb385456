/*
 * Touchable bed that, only while the game is loaded as Simulated, asks for confirmation and then
 * speeds time up by a multiplier of 200.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class InstanceBed : MiriNor.TouchableMesh {

        public override void Input_OnPressed() {
            if(MiriNor.Singleton<GameManagerBase>.Instance.CurrentLoadType != GameManagerBase.LoadType.Simulated) {
                return;
            }

            Window_Popup.Show(new LocString("Localization_Windows", "[WIN_BED_SLEEP]"), do_GoToSleep, null, false);
        }

        private void do_GoToSleep() {
            MiriNor.Singleton<TimeManager>.Instance.Do_SetTimeMultiplier(200);
        }
    }
}
