/*
 * One row in the bug report list. It shows a report's version, platform, date, text and author,
 * and lets the viewer toggle the report's handled and hidden flags, open its full text or save
 * file, and send its author a one-time reward message. The flags live in the shared BugReportInfo,
 * keyed by the report's AppIdentifier. The row hides itself according to the window's Visibility
 * filter; after a flag change it reapplies that filter and calls back so the window can rebuild
 * its layout.
 */
using Telrevia.DataCraft.NodeModels;

using Telrevia.DataCraft.Unity;


using MiriNor;

using NaughtyAttributes;

using System;

using TMPro;

using UnityEngine;

namespace SELTAVEL
{
    public class Window_BugReportViewer_Listing : MonoBehaviour
    {
        #region Data

        [SerializeField] protected BugReportInfo bugReportInfo;
        [SerializeField] protected MH_Interactable setHandledButton;
        [SerializeField] protected MH_Interactable setHiddenButton;
        [SerializeField] protected GameObject isHandledObject;
        [SerializeField] protected GameObject isHiddenObject;
        [SerializeField] protected TextMeshProUGUI userNameText;
        [SerializeField] protected TextMeshProUGUI appVersionText;
        [SerializeField] protected TextMeshProUGUI platformText;
        [SerializeField] protected TextMeshProUGUI dateText;
        [SerializeField] protected TextMeshProUGUI reportText;
        [SerializeField] protected MH_Interactable fullReportButton;
        [SerializeField] protected MH_Interactable openSaveFileButton;
        [SerializeField] protected GameObject hasRewardedObject;
        [SerializeField] protected MH_Interactable rewardButton;

        private Window_BugReportViewer.Visibility visibility;
        private BugReportNode bugReport;
        /// <summary>
        /// Supplied by the window in Do_SetBugReport; both are null-checked when invoked.
        /// </summary>
        private Action<BugReportNode> onOpenSaveFile;
        private Action onRebuildLayout;

        #endregion

        #region Initialization

        void Awake( )
        {
            setHandledButton.onInteracted.AddListener(on_ToggleHandled);
            setHiddenButton.onInteracted.AddListener(on_ToggledHidden);
            fullReportButton.onInteracted.AddListener(on_FullReportButton);
            openSaveFileButton.onInteracted.AddListener(on_OpenSaveFileButton);
            rewardButton.onInteracted.AddListener(on_RewardButton);
        }

        /// <summary>
        /// Stores the report and callbacks first, because Do_SetVisibility and the button handlers
        /// read them. The synchronous part fills every label, and the user name arrives after an
        /// await.
        /// </summary>
        public async void Do_SetBugReport( BugReportNode bugReport, Window_BugReportViewer.Visibility visibility, Action<BugReportNode> onOpenSaveFile, Action onRebuildLayout )
        {
            this.bugReport = bugReport;
            this.onOpenSaveFile = onOpenSaveFile;
            this.onRebuildLayout = onRebuildLayout;

            // Placeholder shown while the user node loads.
            userNameText.text = "...";
            appVersionText.text = bugReport.AppVersion;
            platformText.text = bugReport.Platform;
            dateText.text = bugReport.Date.ToShortDateString( );
            reportText.text = bugReport.Report;

            Do_SetVisibility(visibility);

            bool hasRewarded = bugReportInfo.Get_IsRewarded(bugReport.AppIdentifier);
            hasRewardedObject.SetActive(hasRewarded);
            rewardButton.gameObject.SetActive(hasRewarded == false);

            // A report without a user, or whose user node loads as null, shows "null" as the name.
            if (bugReport.User == null)
            {
                userNameText.text = "null";
                return;
            }

            UserNode userAccount = await bugReport.User.LoadNodeAsync( );

            if (userAccount == null)
            {
                userNameText.text = "null";
                return;
            }

            userNameText.text = userAccount.DisplayName;
        }

        /// <summary>
        /// The indicators always follow the stored flags, and the switch only decides whether the
        /// whole row is active. For a report that is handled but not hidden, Unhandled hides the
        /// row while Unhidden and All show it.
        /// </summary>
        public void Do_SetVisibility( Window_BugReportViewer.Visibility visibility )
        {
            this.visibility = visibility;

            isHandledObject.SetActive(bugReportInfo.Get_IsHandled(bugReport.AppIdentifier));
            isHiddenObject.SetActive(bugReportInfo.Get_IsHidden(bugReport.AppIdentifier));

            switch (visibility)
            {
                case Window_BugReportViewer.Visibility.NONE:
                    gameObject.SetActive(false);
                    break;

                case Window_BugReportViewer.Visibility.All:
                    gameObject.SetActive(true);
                    break;

                case Window_BugReportViewer.Visibility.Unhidden:
                    gameObject.SetActive(bugReportInfo.Get_IsHidden(bugReport.AppIdentifier) == false);
                    break;

                case Window_BugReportViewer.Visibility.Unhandled:
                    gameObject.SetActive(bugReportInfo.Get_IsHidden(bugReport.AppIdentifier) == false && bugReportInfo.Get_IsHandled(bugReport.AppIdentifier) == false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing if the report is already rewarded or has no user to message. Otherwise it
        /// marks the report rewarded and swaps the button for the rewarded marker before the await,
        /// so the inactive button cannot be pressed again while the message is saved.
        /// </summary>
        public async void on_RewardButton( )
        {
            if (bugReportInfo.Get_IsRewarded(bugReport.AppIdentifier) || bugReport.User == null)
            {
                return;
            }

            bugReportInfo.Do_SetRewarded(bugReport.AppIdentifier);

            rewardButton.gameObject.SetActive(false);
            hasRewardedObject.SetActive(true);

            // Creates a message node for the report's user with the message text and a Reward of
            // 1000, then saves it at once.
            DevMessageNode devMessage = DataCraft.CreateUserNode<DevMessageNode>(bugReport.User.Node.AppIdentifier, null);
            devMessage.Message = "Je hebt onlangs een probleem gemeld. Deze melding is voor ons erg nuttig geweest, dus we wilden je even bedanken en je een kleine beloning sturen. Bedankt voor het spelen!";
            devMessage.Reward = 1000;
            await DataCraft.ImmediateSaveNewNodeAsync(devMessage, null);
        }

        #endregion

        #region Listeners

        void on_FullReportButton( )
        {
            // Shows the whole report text in a separate pop-up window.
            WindowManager.Instance.Do_AddWindow<Window_Popup>(false).Do_SetWindow(bugReport.Report);
        }

        void on_OpenSaveFileButton( )
        {
            onOpenSaveFile?.Invoke(bugReport);
        }

        /// <summary>
        /// Flips the handled flag and reapplies the current filter, so the row may switch off, then
        /// asks the window to rebuild so the layout follows the change.
        /// </summary>
        void on_ToggleHandled( )
        {
            if (bugReportInfo.Get_IsHandled(bugReport.AppIdentifier))
            {
                bugReportInfo.Do_SetUnhandled(bugReport.AppIdentifier);
            }
            else
            {
                bugReportInfo.Do_SetHandled(bugReport.AppIdentifier);
            }

            Do_SetVisibility(visibility);
            onRebuildLayout?.Invoke( );
        }

        /// <summary>
        /// Same flow as on_ToggleHandled, for the hidden flag.
        /// </summary>
        void on_ToggledHidden( )
        {
            if (bugReportInfo.Get_IsHidden(bugReport.AppIdentifier))
            {
                bugReportInfo.Do_SetUnhidden(bugReport.AppIdentifier);
            }
            else
            {
                bugReportInfo.Do_SetHidden(bugReport.AppIdentifier);
            }

            Do_SetVisibility(visibility);
            onRebuildLayout?.Invoke( );
        }

        #endregion

        #region DebugMethods

        /// <summary>
        /// Inspector-only reset that clears the flag instead of toggling it, then refreshes the
        /// same way the toggle handlers do.
        /// </summary>
        [Button("Set Unhandled")]
        protected void do_SetUnHandled( )
        {
            bugReportInfo.Do_SetUnhandled(bugReport.AppIdentifier);
            Do_SetVisibility(visibility);
            onRebuildLayout?.Invoke( );
        }

        /// <summary>
        /// Same reset for the hidden flag.
        /// </summary>
        [Button("Set Unhidden")]
        protected void do_SetUnHidden( )
        {
            bugReportInfo.Do_SetUnhidden(bugReport.AppIdentifier);
            Do_SetVisibility(visibility);
            onRebuildLayout?.Invoke( );
        }

        #endregion
    }
}
