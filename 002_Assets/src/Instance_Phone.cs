/*
 * Touchable phone object that opens the phone window when pressed.
 */
using UnityEngine;

namespace SELTAVEL {
    public class Instance_Phone : MiriNor.TouchableMesh {

        public override void Input_OnPressed() {
            MiriNor.Singleton<WindowManager>.Instance.Do_AddWindow<Window_Phone>(false);
        }
    }
}
