/*
 * Drives the main menu's startup. If a session user already exists, Start goes straight to loading
 * the save. Otherwise it blacks out the screen, holds an input-disable token and plays the
 * splashes, which first downloads an optional stakeholder image and loads localization, then
 * checks login. A logged-out player must pass an online version check before logging in, and an
 * outdated build gets a popup with no buttons. Every successful path ends in on_SaveFileLoaded,
 * which returns the input token, fades in, starts the camera tour and opens the save-games window.
 */
using SELTAVEL.PortfolioApp;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class MainMenuManager : GameManagerBase
    {
        const string splashImageUrl = "https://downloads.example/app/SplashImage.png";
        const string downloadPageUrl = "https://download-page.example/";
        [SerializeField] Splash stakeholderSplash;
        [SerializeField] RawImage stakeholderImage;
        [SerializeField] RectTransform fullResolutionRectT;
        [SerializeField] SplashPlayer splashPlayer;
        [SerializeField] NewsPopup newsPopup;
        [SerializeField] CameraTourManager tourManager;
        [SerializeField] PortfolioInstance portfolioInstance;
        [SerializeField] GameObject optionsPopupButton;
        [SerializeField] GameObject spinner;
        ActionToken inputToken;

        /// <summary>
        /// Static, so the splashes play only on the first visit to the menu in a run.
        /// </summary>
        static bool hasPlayedSplashes;

        void Start()
        {
            optionsPopupButton.gameObject.SetActive(false);
            
            if (SessionManager.user != null)
            {
                Debug.Log("Already logged in");

                Destroy(splashPlayer.gameObject);
                do_LoadSaveFile(SessionManager.Get_PlayerSaveFile(), LoadType.Barebones);
                on_SaveFileLoaded();
                return;
            }


            fadeScreen.Do_ShowBlack();
            // The token is given back in on_SaveFileLoaded, so input stays blocked through the
            // splashes and login.
            Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref inputToken);
            do_PlaySplashes();
        }

        async void do_PlaySplashes()
        {
            if (hasPlayedSplashes)
            {
                Destroy(splashPlayer.gameObject);
                do_CheckIsLoggedIn();
                return;
            }

            hasPlayedSplashes = true;
            Texture2D stakeholderTexture = await Awaitables.Do_DownloadTexture(splashImageUrl, 5);
            // A failed download removes the stakeholder splash rather than showing an empty image.
            if (stakeholderTexture == null)
            {
                splashPlayer.Do_RemoveSplash(stakeholderSplash);
            }
            else
            {
                do_SetStakeholderSplash(stakeholderTexture);
            }

            await LocalizationManager.Do_LoadLocalization(true);

            // do_CheckIsLoggedIn runs when the splash sequence ends.
            splashPlayer.Do_PlaySplashes(do_CheckIsLoggedIn);
        }

        void do_SetStakeholderSplash(Texture2D texture)
        {
            stakeholderImage.texture = texture;
            
            // make the image fit in the rect transform, keeping aspect ratio
            Vector2 rectSize = fullResolutionRectT.rect.size;
            Vector2 imageSize = new Vector2(texture.width, texture.height);
            
            // Fits the image inside the rect while keeping its aspect ratio. A 1920x1080 rect and
            // a 1000x1000 image give min(1.92, 1.08) = 1.08, so the image becomes 1080x1080.
            float scale = Mathf.Min(rectSize.x / imageSize.x, rectSize.y / imageSize.y);
            stakeholderImage.rectTransform.sizeDelta = imageSize * scale;
        }

        async void do_CheckIsLoggedIn()
        {
            // Let the localization loading finish
            while (LocalizationManager.currentState == LocalizationManager.LocalizationState.Loading)
            {
                await Awaitable.NextFrameAsync();
            }

            // The null check covers the skip path, where the splash player was already destroyed.
            if (splashPlayer != null) Destroy(splashPlayer.gameObject);

            if (Singleton<LoginStarter>.Instance.isLoggedIn)
            {
                on_LoggedIn();
                return;
            }

            do_StartLoading();
        }

        async void do_StartLoading()
        {
            spinner.gameObject.SetActive(false);

            string onlineVersionText = await AppVersion.Get_OnlineVersionText();
            // If the online text can't be parsed, for example because the download failed, the
            // check passes and login goes ahead.
            bool isValid = AppVersion.Get_IsValidVersion(onlineVersionText);
            if (isValid)
            {
                Singleton<LoginStarter>.Instance.Do_LogIn(on_LoggedIn);
            }
            else
            {
                string platformKey = AppVersion.Get_PlatformKey();
                // The key includes the platform, as in "[MENU_UPDATE_windows]", and takes the
                // online version and the download page as parameters.
                LocString messageString = new LocString("Localization_Menu", "[MENU_UPDATE_" + platformKey + "]", onlineVersionText, downloadPageUrl);
                Window_Popup window = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Popup>();
                // With no buttons, the player stays on this message.
                window.Do_SetWindowNoButtons(messageString);
            }
        }

        async void on_LoggedIn()
        {
            // News and session data are awaited first because the portfolio setup and save load
            // that follow depend on them.
            await NewsManager.Get_News();
            await SessionManager.Do_FetchData();
            PortfolioInstance.Instance.SetupInstance(Singleton<LoginStarter>.Instance.loginInfo, SessionManager.user);
            Analytics.Do_LogLoggedIn();
            Analytics.Do_PushLogs();
            SaveFile saveFile = SessionManager.Get_PlayerSaveFile();
            do_LoadSaveFile(saveFile, LoadType.Barebones);
            on_SaveFileLoaded();
        }

        private void on_SaveFileLoaded()
        {
            optionsPopupButton.gameObject.SetActive(true);
            ActionToken.Do_Return(ref inputToken);
            fadeScreen.Do_FadeIn();

            tourManager.Do_StartTour();
            // Closes any open windows before opening the save-games window.
            Singleton<WindowManager>.Instance.Do_CloseAll();
            Window_MainMenu_SaveGames window = Singleton<WindowManager>.Instance.Do_AddWindow<Window_MainMenu_SaveGames>();
            window.Do_SetWindow();
            newsPopup.Do_CheckNews();
        }
    }
}
