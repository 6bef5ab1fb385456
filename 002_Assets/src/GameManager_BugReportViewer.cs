/*
 * Runs the game scene as a viewer for submitted bug reports. On start it hides the end-of-day
 * screen and opens the report list window. When a report's save file is chosen, it loads that file
 * in simulated mode and starts the simulation. It keeps the report's ID, text and save categories
 * so the on-screen buttons can show the report, toggle its handled and hidden flags in the shared
 * BugReportInfo, reload the session, or copy the save into an EditorSaveFile asset.
 */
using System.Linq;


using MiriNor;

using NaughtyAttributes;

using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class GameManager_BugReportViewer : GameManagerBase
    {
        #region Data

        [Header("Bug Report Viewer")]
        [SerializeField] protected BugReportInfo bugReportInfo;
        [SerializeField] protected MH_Button bugReportViewerButton;
        [SerializeField] protected MH_Button showReportButton;
        [SerializeField] protected MH_Button toggleHandledButton;
        [SerializeField] protected MH_Button toggleHiddenButton;
        [SerializeField] protected GameObject isHandledObject;
        [SerializeField] protected GameObject isHiddenObject;
        [SerializeField] protected EditorSaveFile editorSaveFile;
        [SerializeField] protected BugReport currentBugReport;
        [SerializeField] protected SaveFileCategory[] currentSaveFile;
        /// <summary>
        /// Set by do_LoadSaveFile and null until a report is loaded; the toggle and show-report
        /// handlers use it as it stands.
        /// </summary>
        protected string bugReportID;
        protected string bugReport;

        #endregion

        #region Initialization

        protected override void Awake( )
        {
            base.Awake( );

            bugReportViewerButton.onInteracted.AddListener(do_ReloadScene);
            showReportButton.onInteracted.AddListener(on_ShowReportButton);
            toggleHandledButton.onInteracted.AddListener(on_ToggleHandled);
            toggleHiddenButton.onInteracted.AddListener(on_ToggleHidden);
        }

        void Start( )
        {
            EndOfDayScreen.Instance.gameObject.SetActive(false);

            on_BugReportViewerButton( );
        }

        /// <summary>
        /// Static entry point for the list window. It assumes GameManagerBase.Instance is this
        /// type, because the as-cast gives null for any other manager and the call then throws.
        /// </summary>
        public static void Do_LoadSaveFile( BugReportNode bugReport, SaveFile saveFile )
        {
            (GameManagerBase.Instance as GameManager_BugReportViewer).do_LoadSaveFile(bugReport, saveFile);
        }

        protected void do_LoadSaveFile( BugReportNode bugReport, SaveFile saveFile )
        {
            this.bugReportID = bugReport.AppIdentifier;
            this.bugReport = bugReport.Report;
            this.currentBugReport = new BugReport (bugReport);
            // Categories are captured here, before the load call, and this array is what
            // do_SaveToEditorSaveFile later writes.
            this.currentSaveFile = saveFile.Get_Categories( ).ToArray( );

            // The indicators start from the stored flags for this report's AppIdentifier.
            isHiddenObject.SetActive(bugReportInfo.Get_IsHidden(bugReport.AppIdentifier));
            isHandledObject.SetActive(bugReportInfo.Get_IsHandled(bugReport.AppIdentifier));

            do_LoadSaveFile(saveFile, LoadType.Simulated);

            do_StartSimulation( );
        }

        [ContextMenu("Save to EditorSaveFile")]
        [Button("Save to EditorSaveFile")]
        protected void do_SaveToEditorSaveFile( )
        {
            // Builds a new SaveFile from the captured categories; before any report is loaded,
            // currentSaveFile holds whatever the inspector serialized.
            SaveFile saveFile = new(currentSaveFile);
            editorSaveFile.Do_Save(saveFile);
        }

        #endregion

        #region Listeners

        protected void do_ReloadScene( )
        {
            GameSession.Do_ReloadSession( ).Invoke( );
        }

        protected void on_BugReportViewerButton( )
        {
            WindowManager.Instance.Do_AddWindow<Window_BugReportViewer>(false);
        }

        protected void on_ShowReportButton( )
        {
            Window_Popup.Show(LocString.SKIP(bugReport), false);
        }

        protected void on_ToggleHidden( )
        {
            // Flips the stored flag, then reads it back so the indicator shows what BugReportInfo
            // now holds.
            if (bugReportInfo.Get_IsHidden(bugReportID))
            {
                bugReportInfo.Do_SetUnhidden(bugReportID);
            }
            else
            {
                bugReportInfo.Do_SetHidden(bugReportID);
            }

            isHiddenObject.SetActive(bugReportInfo.Get_IsHidden(bugReportID));
        }

        protected void on_ToggleHandled( )
        {
            if (bugReportInfo.Get_IsHandled(bugReportID))
            {
                bugReportInfo.Do_SetUnhandled(bugReportID);
            }
            else
            {
                bugReportInfo.Do_SetHandled(bugReportID);
            }

            isHandledObject.SetActive(bugReportInfo.Get_IsHandled(bugReportID));
        }

        #endregion
    }
}
