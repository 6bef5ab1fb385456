/*
 * Sends a bug report from this window: the player's text, app version, platform and local time are
 * stored as a new report node, together with an optional save file. Awake prepares the window, and
 * the submit button's handler shows a blocker, gathers the save, stores the report, uploads the
 * save if the toggle is on, then shows a thank-you popup.
 */
using System;
using MiriNor;
using Telrevia.DataCraft.Unity;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_BugReporter : Window
    {
        [Header("Bug Reporter")]
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private ToggleButton includeSaveFileToggle;
        [SerializeField] private MH_Button submitButton;

        [SerializeField] private GameObject blocker;

        protected override void Awake()
        {
            base.Awake();
            // The blocker starts hidden and is turned on when a report is submitted.
            blocker.SetActive(false);
            submitButton.onInteracted.AddListener(on_SubmitButton);
            // Including the save file is on by default.
            includeSaveFileToggle.Do_SetSelected(true);
        }

        private async void on_SubmitButton()
        {
            blocker.SetActive(true);
            // In a game the live game save is used; otherwise the session's player save file is
            // used.
            var save = (GameSession.isInGame) ? GameManagerBase.Instance.Get_Save() : SessionManager.Get_PlayerSaveFile();

            var saveFileBytes = SaveFile.Do_SerializeToBytes(save);

            var bugReport = Telrevia.DataCraft.Unity.DataCraft.CreateUserNode<BugReportNode>();
            bugReport.User = Telrevia.DataCraft.Lib.Models.NodeReference<Telrevia.DataCraft.NodeModels.UserNode>.Create(SessionManager.user);
            bugReport.Report = inputField.text;
            bugReport.AppVersion = Application.version;
            bugReport.Platform = Application.platform.ToString();
            bugReport.Date = System.DateTime.Now;
            // An empty file slot named "Save" is attached to the report here, and the later upload
            // fills it.
            bugReport.Save = Telrevia.DataCraft.Lib.Models.DataCraftFile.CreateEmpty(bugReport, "Save");

            // The report is stored first, so any file upload runs only after this save finishes.
            await Telrevia.DataCraft.Unity.DataCraft.ImmediateSaveNewNodeAsync(bugReport);
            if (includeSaveFileToggle.Get_IsSelected())
                await bugReport.Save.UploadFileAsync(saveFileBytes, "stable_success_savefile.json", bugReport);

            // The thank-you popup appears only after both awaited steps have completed.
            Window_Popup.Show(new LocString("Localization_Windows", "[WIN_BUGREPORT_THANK]"), true);
        }
    }
}
