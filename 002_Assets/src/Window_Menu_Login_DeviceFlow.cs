/*
 * Shows the device-login URL and code, logs both, copies the URL, and opens the URL with the code
 * appended as its code query parameter.
 */
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Menu_Login_DeviceFlow : Window
    {
        [Header("Login Device Flow")]
        [SerializeField] private TextMeshProUGUI urlText;
        [SerializeField] private TextMeshProUGUI codeText;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Do_SetWindow(string url, string code)
        {
            Debug.Log(url);
            Debug.Log(code);

            FrankUtility.Do_Copy(url);
            urlText.text = url;
            codeText.text = code;

            Application.OpenURL($"{url}?code={code}");
        }
    }
}
