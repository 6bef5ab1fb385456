/*
 * Touchable computer object: on Awake its exclamation icon is attached under its building's icon,
 * state changes are forwarded to that icon, and a press opens the computer window.
 */
using UnityEngine;

namespace SELTAVEL {
    public class ComputerInstance : MiriNor.TouchableMesh {
        [SerializeField] private Instance_Building building;
        [SerializeField] private ExclemationIcon exclemationIcon;

        private void Awake() {
            building.ExcIcon.Do_AddSubIcon(exclemationIcon);
        }

        public void Do_SetExclemationIcon(ExclemationState state) {
            exclemationIcon.Do_SetExclemationState(state);
        }

        public override void Input_OnPressed() {
            MiriNor.Singleton<WindowManager>.Instance.Do_AddWindow<Window_Computer>(false);
        }
    }
}
