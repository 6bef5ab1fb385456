/*
 * Options popup with quit, main-menu and bug-report buttons plus a volume control. Each show hides
 * the main-menu button outside a game session and hides the quit button except on the Windows,
 * macOS and Linux players. It then rebuilds the layout and fits the window height to it. Quit
 * exits at once from the menus but asks for confirmation during a game. The main-menu button
 * always asks before stopping the session.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_OptionsPopup : Window
    {
        [Header("Options Popup")]
        [SerializeField] private RectTransform windowRectT;

        [SerializeField] private SimpleLayout layout;

        [SerializeField] private MH_Button quitButton;
        [SerializeField] private MH_Button mainMenuButton;
        [SerializeField] private MH_Button bugReportButton;
        [SerializeField] private VolumeControl volumeControl;

        protected override void Awake()
        {
            base.Awake();

            quitButton.onInteracted.AddListener(on_QuitButton);
            mainMenuButton.onInteracted.AddListener(on_MainMenuButton);
            bugReportButton.onInteracted.AddListener(on_BugReportButton);
        }

        public override void Do_ShowWindow(bool delay, bool animateFromUp)
        {
            base.Do_ShowWindow(delay, animateFromUp);

            bool isInGame = GameSession.isInGame;
            // Only the three standalone player platforms count, so the quit button is hidden in
            // the editor and on every other platform.
            bool isPcPlatform = UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer || UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer;
            mainMenuButton.gameObject.SetActive(isInGame);
            quitButton.gameObject.SetActive(isPcPlatform);

            // Runs after the visibility changes so the layout is built from the current set of
            // buttons.
            do_BuildLayout();
        }

        private void do_BuildLayout()
        {
            layout.BuildLayout();
            // Adds 80 units to the built layout height. For example, a 300-unit layout gives a
            // 380-unit window.
            float height = layout.RectTransform.rect.height + 80;

            windowRectT.sizeDelta = new Vector2(windowRectT.sizeDelta.x, height);
        }

        private void on_QuitButton()
        {
            // Outside a game session there is no progress at risk, so quitting skips the warning
            // popup.
            if (!GameSession.isInGame)
            {
                Application.Quit();
                return;
            }
            Window_Popup.Show(new LocString("Localization_Menu", "[MENU_QUIT_WARNING]"), () =>
            {
                Application.Quit();
            }, () =>
            {

            }, true);
        }

        private void on_MainMenuButton()
        {
            Window_Popup.Show(new LocString("Localization_Menu", "[MENU_RETURN]"), () =>
            {
                // The session is stopped only when the player confirms. The empty second lambda
                // does nothing on decline.
                GameSession.Do_StopSession();
            }, () =>
            {

            }, true);
        }

        private void on_BugReportButton()
        {
            Singleton<WindowManager>.Instance.Do_AddWindow<Window_BugReporter>(true);
        }
    }
}
