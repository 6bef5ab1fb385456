/*
 * A main-menu window that shows login details, a logout button and the save slot. Do_SetWindow
 * fills in the login text, then shows either the save listing or a not-yet-startable notice,
 * depending on whether any of the session's groups has started. Loading starts a game session with
 * the player's save, and deleting asks for confirmation first.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_MainMenu_SaveGames : Window
    {
        [Header("SaveGames")]
        [SerializeField] private GameObject cantStartYet;
        [SerializeField] private SaveFileListing saveFileListing;
        [SerializeField] private LocalizationText loggedInText;
        [SerializeField] private GameObject loaderObject;
        [SerializeField] MH_Button logoutButton;
        [SerializeField] TextMeshProUGUI organisationNameText;
        [SerializeField] TextMeshProUGUI groupNameText;
        protected override void Awake()
        {
            base.Awake();
            logoutButton.onInteracted.AddListener(on_LogOutButton);
        }
        public void Do_SetWindow()
        {
            do_SetLoginUI();
            loaderObject.SetActive(false);

            if (!get_CanStart())
            {
                saveFileListing.gameObject.SetActive(false);
                cantStartYet.SetActive(true);
                return;
            }

            saveFileListing.gameObject.SetActive(true);
            cantStartYet.SetActive(false);
            do_SetListings();
        }

        /// <summary>
        /// Returns true as soon as one group has started; with no groups it returns false.
        /// </summary>
        private bool get_CanStart()
        {
            foreach (var group in SessionManager.groups)
            {
                if (group.Started) return true;
            }

            return false;
        }

        private void do_SetListings()
        {
            saveFileListing.Do_SetListing(on_Load, on_Delete);
        }

        private void do_SetLoginUI()
        {
            bool loggedIn = Singleton<LoginStarter>.Instance.isLoggedIn;
            loggedInText.gameObject.SetActive(loggedIn);
            // When logged out, only the logged-in text is hidden; the group and organisation
            // labels keep whatever text they had.
            if (!loggedIn) return;

            loggedInText.Do_SetParameter(Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Name);
            // Falls back to empty text when there is no main group or no organisation; only the
            // first organisation's name is shown.
            groupNameText.text = SessionManager.mainGroup != null ? SessionManager.mainGroup.Name : string.Empty;
            organisationNameText.text = FrankUtility.Get_IsEmptyCollection(Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Organisations) ? string.Empty : System.Linq.Enumerable.First(Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Organisations).Name;
        }

        private void on_Load()
        {
            GameSession.Do_StartSession(SessionManager.Get_PlayerSaveFile(), GameMode.Default);
        }

        private void on_Delete()
        {
            Window_Popup window = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Popup>();
            // The first action runs on confirm: it deletes the save and fills the listing again
            // from the save file. The second action, for cancel, does nothing.
            window.Do_SetWindow(new LocString("Localization_Menu", "[MENU_SAVE_DELETE]"), () =>
            {
                SessionManager.Do_DeleteSave();
                do_SetListings();
            }, () => { });
        }

        private void on_LogOutButton()
        {
            Singleton<LoginStarter>.Instance.Do_LogOut();
        }
    }
}
