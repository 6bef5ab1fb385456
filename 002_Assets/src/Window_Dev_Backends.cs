/*
 * Lets a developer switch between the live, acceptation and test backends. Each time the window is
 * shown, the button for the backend already in use is disabled. Choosing another backend stores it
 * through BackendManager and shows a popup asking for an app restart.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Dev_Backends : Window
    {
        [SerializeField] private MH_Interactable selectLiveButton;
        [SerializeField] private MH_Interactable selectAcceptationButton;
        [SerializeField] private MH_Interactable selectTestButton;

        protected override void Awake()
        {
            base.Awake();
             selectLiveButton.onInteracted.AddListener(on_SelectLive);
             selectAcceptationButton.onInteracted.AddListener(on_SelectAcceptation);
             selectTestButton.onInteracted.AddListener(on_SelectTest);
        }

        public override void Do_ShowWindow(bool delay = true, bool animateFromUp = true)
        {
            base.Do_ShowWindow(delay, animateFromUp);
            // Read on every show, so the disabled button always matches the current backend.
            var type = BackendManager.Get_BackendType();
            selectLiveButton.Do_SetInputEnabled(type != BackendManager.BackendType.Live);
            selectAcceptationButton.Do_SetInputEnabled(type != BackendManager.BackendType.Acceptation);
            selectTestButton.Do_SetInputEnabled(type != BackendManager.BackendType.Test);
        }

        private void on_SelectLive()
        {
            BackendManager.Do_SetBackendType(BackendManager.BackendType.Live);
            showMessage("Live");
        }

        private void on_SelectAcceptation()
        {
            BackendManager.Do_SetBackendType(BackendManager.BackendType.Acceptation);
            showMessage("Acceptation");
        }

        private void on_SelectTest()
        {
            BackendManager.Do_SetBackendType(BackendManager.BackendType.Test);
            showMessage("Test");
        }

        private void showMessage(string backend)
        {
            // The message, written in Dutch, says the backend was changed to the given name and
            // asks the user to restart the app. The action passed to the popup calls showMessage
            // again with the same name.
            Window_Popup.Show(LocString.SKIP("Backend aangepast naar \"" + backend + "\". \nStart app opnieuw op."), () =>
            {
                showMessage(backend);
            }, true);
        }
    }
}
