/*
 * Global on/off switch for every interactable. Do_SetEnabled stores the flag and sets each tracked
 * instance's GameObject active state. OnEnable reapplies the stored flag, so an object enabled
 * while the switch is off is deactivated at once.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class GameInteractable : MiriNor.TrackInstances<GameInteractable>
    {
        private static bool isEnabled = true;

        public static void Do_SetEnabled(bool enabled)
        {
            isEnabled = enabled;
            foreach (GameInteractable interactable in _instanceList)
                interactable.on_InteractableStateChange(enabled);
        }

        /// <summary>
        /// Keeps inactive instances in the tracked list so that Do_SetEnabled(true) can reach them.
        /// </summary>
        protected override bool trackDisabledInstances => true;

        protected override void OnEnable()
        {
            base.OnEnable();
            on_InteractableStateChange(isEnabled);
        }


        private void on_InteractableStateChange(bool enabled)
        {
            gameObject.SetActive(enabled);
        }
    }
}
