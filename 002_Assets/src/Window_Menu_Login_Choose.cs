/*
 * Offers two login routes, the preferred login type or the device flow, and starts the chosen one
 * through the LoginStarter singleton with the stored onLoggedIn callback. One Do_SetWindow
 * overload opens the window with both error messages hidden. The other shows the network error or
 * the general error, depending on the failure reason from an earlier attempt.
 */
using System;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Menu_Login_Choose : Window
    {
        [Header("Login Choose Flow")]
        [SerializeField] private MH_Button defaultButton;
        [SerializeField] private MH_Button backupButton;

        [SerializeField] private GameObject networkErrorMessage;
        [SerializeField] private GameObject otherErrorMessage;

        private Action onLoggedIn;

        protected override void Awake()
        {
            base.Awake();

            defaultButton.onInteracted.AddListener(on_DefaultButton);
            backupButton.onInteracted.AddListener(on_BackupButton);
        }

        public void Do_SetWindow(Action onLoggedIn)
        {
            this.onLoggedIn = onLoggedIn;

            networkErrorMessage.SetActive(false);
            otherErrorMessage.SetActive(false);
        }

        public void Do_SetWindow(Telrevia.Unity.Auth.LoginHandlers.FailureReason failureReason, Action onLoggedIn)
        {
            this.onLoggedIn = onLoggedIn;
            // Exactly one message is shown. A Network reason shows the network message, and every
            // other reason shows the general one.
            networkErrorMessage.SetActive(failureReason == Telrevia.Unity.Auth.LoginHandlers.FailureReason.Network);
            otherErrorMessage.SetActive(failureReason != Telrevia.Unity.Auth.LoginHandlers.FailureReason.Network);
        }

        private void do_ChooseLoginType(LoginStarter.LoginType loginType)
        {
            // Only the external-browser and UniWebView types close this window, and they close it
            // before the login starts. Other types, such as DeviceFlow, leave it open.
            if (loginType == LoginStarter.LoginType.ExternalBrowser || loginType == LoginStarter.LoginType.UniWebView)
            {
                do_Close();
            }

            Singleton<LoginStarter>.Instance.Do_LogIn(loginType, onLoggedIn);
        }

        private void on_DefaultButton()
        {
            var loginType = LoginStarter.Get_PreferredLoginType();

            do_ChooseLoginType(loginType);
        }

        private void on_BackupButton()
        {
            // The backup route always uses the device flow, regardless of the preferred type.
            do_ChooseLoginType(LoginStarter.LoginType.DeviceFlow);
        }
    }
}
