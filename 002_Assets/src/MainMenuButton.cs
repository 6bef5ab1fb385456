/*
 * Opens the options popup when its button is pressed and keeps the button's input disabled until
 * that window's object is destroyed.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class MainMenuButton : MonoBehaviour
    {
        [SerializeField] MH_Button button;

        GameObject windowObject;

        void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        private void on_ButtonPressed()
        {
            Window_OptionsPopup window = Singleton<WindowManager>.Instance.Do_AddWindow<Window_OptionsPopup>();
            windowObject = window.gameObject;

            // StartCoroutine needs an active object, so when this one is inactive the button stays
            // enabled.
            if (gameObject.activeInHierarchy) StartCoroutine(routine_CheckWindow());
        }

        System.Collections.IEnumerator routine_CheckWindow()
        {
            button.Do_SetInputEnabled(false);
            while (true)
            {
                // Unity's overloaded == reports a destroyed object as null, which ends the wait.
                if (windowObject == null) break;
                yield return null;
            }
            button.Do_SetInputEnabled(true);
        }
    }
}
