/*
 * Collects a username and password and hands them to the password-grant login callback.
 * Do_SetWindow clears the password, disables login, hides both error messages, shows the retry
 * notice when asked, and focuses whichever field needs input. Typing in either field enables login
 * only while both fields are non-blank. Submitting with the login button or by submitting the
 * password field closes the window and then invokes the callback. Tab moves focus from the
 * username field to the password field.
 */
using MiriNor;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Telrevia.Unity.Auth.LoginHandlers.Password.PasswordGrantLoginHandler;

namespace SELTAVEL
{
    public class Window_Menu_Login_PasswordFlow : Window
    {
        [Header("Login Password Flow")]
        [SerializeField] private TMP_InputField usernameInputField;
        [SerializeField] private TMP_InputField passwordInputField;
        [SerializeField] private MH_Button loginButton;
        [SerializeField] private GameObject networkErrorMessage;
        [SerializeField] private GameObject otherErrorMessage;
        [SerializeField] private GameObject isRetryMessage;

        private LoginSubmittedCallback callback;

        protected override void Awake()
        {
            base.Awake();

            usernameInputField.onValueChanged.AddListener(on_ValueChanged);
            passwordInputField.onValueChanged.AddListener(on_ValueChanged);

            passwordInputField.onSubmit.AddListener(on_Submit);

            loginButton.onInteracted.AddListener(on_Submit);
        }

        public void Do_SetWindow(LoginSubmittedCallback callback, bool isRetry)
        {
            UnityEngine.Debug.Log(isRetry);

            this.callback = callback;

            passwordInputField.text = string.Empty;

            // The password was just cleared, so login cannot be valid until the user types again.
            loginButton.Do_SetInputEnabled(false);

            networkErrorMessage.SetActive(false);
            otherErrorMessage.SetActive(false);
            isRetryMessage.SetActive(isRetry);

            // Any previous username is kept, so a retry only needs the password and focus goes
            // straight to it.
            if (string.IsNullOrWhiteSpace(usernameInputField.text))
            {
                usernameInputField.Select();
            }
            else
            {
                passwordInputField.Select();
            }
        }

        private void on_ValueChanged(string s)
        {
            loginButton.Do_SetInputEnabled(!(string.IsNullOrWhiteSpace(usernameInputField.text) || string.IsNullOrWhiteSpace(passwordInputField.text)));
        }

        /// <summary>
        /// Adapts the input field's string-argument submit event to the shared parameterless
        /// submit.
        /// </summary>
        private void on_Submit(string s)
        {
            on_Submit();
        }

        private void on_Submit()
        {
            UnityEngine.Debug.Log("Is submitting");

            // The window closes before the credentials are passed on, and the third callback
            // argument is always null here.
            do_Close();
            callback?.Invoke(usernameInputField.text, passwordInputField.text, null);
        }

        private void Update()
        {
            // Keyboard.current is null when no keyboard is present, so the tab handling is
            // skipped.
            if (Keyboard.current == null)
            {
                return;
            }

            if (!Keyboard.current.tabKey.wasPressedThisFrame)
            {
                return;
            }

            // Tab is handled only from the username field. From any other field this code does
            // nothing.
            if (usernameInputField.isFocused)
            {
                passwordInputField.Select();
            }
        }
    }
}
