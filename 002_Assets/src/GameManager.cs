/*
 * Loads the session's save file and game mode at start, then starts the simulation. Saving is
 * skipped unless the mode is Default; otherwise one save file is built and written to both
 * SessionManager and GameSession. At each end of day, after the base handling, pending developer
 * messages are read from the DataCraft store. Each one becomes a money-reward letter queued for
 * mail delivery, and its node is then deleted. Two inspector buttons copy a save between the
 * online session and the serialized editor save asset.
 */
using MiriNor;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using FileModel = Telrevia.DataCraft.Api.Models.File;

namespace SELTAVEL
{
    public class GameManager : GameManagerBase
    {
        [SerializeField] EditorSaveFile copySaveFile = null;
        /// <summary>
        /// Written only by Start through the out parameter, so it reads Default until Start has
        /// run.
        /// </summary>
        GameMode gameMode = GameMode.Default;

        protected void Start()
        {
            GameSession.Get_SaveFile(out SaveFile saveFile, out gameMode);
            do_LoadSaveFile(saveFile);

            do_StartSimulation();
        }

        /// <summary> Saves the game state. </summary>
        public override void Do_SaveGameState()
        {
            // Any mode other than Default returns before a save file is even created.
            if (gameMode != GameMode.Default) return;
            SaveFile saveFile = do_CreateSaveFile();

            SessionManager.Do_Save(saveFile);
            GameSession.Do_Save(saveFile);
        }

        public override async Awaitable On_EndOfDayAsync()
        {
            await base.On_EndOfDayAsync();
            await do_DevMessageCheck();
        }

        protected override void do_LoadSaveFile(SaveFile saveFile, LoadType loadType = LoadType.Simulated)
        {
            base.do_LoadSaveFile(saveFile, loadType);
        }

        protected override async void do_CheckNewCompletedLessons()
        {
            await Singleton<UnlockManager>.Instance.Do_CompletedLessonsCheck();
        }

        protected async Awaitable do_DevMessageCheck()
        {
            var devMessageNodes = await Telrevia.DataCraft.Unity.DataCraft.GetNodesAsync<DevMessageNode>();
            if (devMessageNodes.Get_IsEmptyCollection())
            {
                Debug.Log("DevMessages: 0");
                return;
            }

            // Letters carry the following day, so with CurrentDay 5 each reward letter is given
            // day 6.
            int day = Singleton<TimeManager>.Instance.CurrentDay + 1;
            string senderClient = "Studio Team";
            Debug.Log($"DevMessages: {devMessageNodes.Count()}");
            foreach (DevMessageNode node in devMessageNodes)
            {
                Letter mail = Letter.Reward_Money(day, senderClient, LocString.SKIP(node.Message), node.Reward, FinancialHistoryType.Inc_Reward);
                Singleton<ScheduleManager_Mail>.Instance.Do_SendLetterToDeliver(mail);
                // Each node is deleted only after its letter is queued.
                await Telrevia.DataCraft.Unity.DataCraft.DeleteNodeAsync(node);
            }
        }


        [NaughtyAttributes.Button("Copy online- to editor save")]
        protected void do_CopySaveFile() { 
            // Needs copySaveFile to be assigned in the inspector; it is null otherwise.
            SaveFile saveFile = SessionManager.Get_PlayerSaveFile();
            copySaveFile.Do_Save(saveFile);
        }

        [NaughtyAttributes.Button("Copy edittor- to online save")]
        protected void do_CopySaveFile2()
        {
            SaveFile saveFile = copySaveFile.Get();
            SessionManager.Do_Save(saveFile);
        }
    }
}
