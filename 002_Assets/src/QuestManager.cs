/*
 * Tracks quests by ID in three saved lists (triggerable, active and finished) and shows the active
 * ones in a panel that can be collapsed. New triggerable quests are queued with the questgiver
 * character. Accepting a quest makes it active, or finishes it at once if it has no objectives.
 * While quests are active, a coroutine polls each listing and finishes any quest whose required
 * steps are done; that rebuilds the panel and can make a follow-up quest triggerable. The day
 * hooks start and stop the polling, and they drop the cached questgiver at day end.
 */
using UnityEngine;
using System.Collections.Generic;
using MiriNor;
using System.Collections;

namespace SELTAVEL
{
    using CM = CustomerManager;

    public class QuestManager : Singleton<QuestManager>, IStartOfDay, IEndOfDay
    {
        /// <summary>
        /// Key under which ReadWriteUtility stores this manager's state in a save file.
        /// </summary>
        private const string dataKey = "questmanager";

        [Header("UI")]
        [SerializeField] private GameObject uiBase;
        [SerializeField] private GameObject isShowingObject;
        [SerializeField] private GameObject isHidingObject;
        [SerializeField] private MH_Button hideButton;
        [SerializeField] private MH_Button showButton;
        [SerializeField] private QuestListing listingPrefab;
        [SerializeField] private SimpleLayout listingLayout;

        /// <summary>
        /// The string passed to each list is its own save key, so the three lists are stored
        /// separately.
        /// </summary>
        private SavableList_String triggerableQuests = new SavableList_String("quests_triggerable");
        private SavableList_String activeQuests = new SavableList_String("quests_active");
        private SavableList_String finishedQuests = new SavableList_String("quests_finished");

        private List<QuestListing> listings = new List<QuestListing>();
        private Coroutine goalCheckRoutine;

        private CharacterInstance_Questgiver questGiver;


        // METHODS - SAVING
        public void Do_ReadData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);

            // Rebuilding after a load makes the panel and the polling match the loaded active
            // list.
            do_BuildQuestUI();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
        }


        // METHODS - MONO
        protected override void Awake()
        {
            base.Awake();

            hideButton.onInteracted.AddListener(on_HideButton);
            showButton.onInteracted.AddListener(on_ShowButton);   
        }


        // METHODS - GETTERS
        public bool Get_IsQuestTriggerable(string id)
        {
            return triggerableQuests.Get_ContainsValue(id);
        }

        public bool Get_IsQuestActive(string id)
		{
            return activeQuests.Get_ContainsValue(id);
		}

        public bool Get_IsQuestFinished(string id)
        {
            return finishedQuests.Get_ContainsValue(id);
        }

        public bool Get_IsTutorialFinished()
        {
            // The tutorial counts as finished only once quest_tutorial6 is in the finished list.
            return Get_IsQuestFinished("quest_tutorial6");
        }

        public bool Get_HasActiveQuests()
        {
            return activeQuests.length > 0;
        }

        public string Get_FirstActiveQuest()
        {
            // Returns null rather than an ID when no quest is active.
            if (activeQuests.length == 0)
                return null;

            return activeQuests.Get_Value(0);
        }


        // METHODS - DO
        public void Do_AddTriggerableQuest(string questID)
        {
            // A quest already in the triggerable list is ignored, so it is never queued with the
            // questgiver twice.
            if (triggerableQuests.Get_ContainsValue(questID))
                return;

            triggerableQuests.Do_AddValue(questID);

            // The ID is resolved to a Quest there; an ID with no matching quest is skipped.
            do_CheckQuestGiver(questID);
        }

        public void Do_AcceptQuest(Quest quest)
        {
            // onQuestStarted runs before the quest is placed anywhere else, so for a quest without
            // objectives the start handlers run before the finish handlers.
            triggerableQuests.Do_RemoveValue(quest.identifier);
            quest.onQuestStarted?.Invoke();

            //If the quest has no objectives, it is finished right away
            if (!quest.hasObjectives)
            {
                // A quest without objectives never enters activeQuests and never gets a listing.
                Do_FinishQuest(quest);
                return;
            }

            // The rebuild creates the listing and restarts the polling that will later finish this
            // quest.
            activeQuests.Do_AddValue(quest.identifier);
            do_BuildQuestUI();
        }


        public void Do_FinishQuest(Quest quest)
        {
            if (quest == null) return;

            // Lists and UI are updated before onQuestFinished runs, so its handlers already see
            // the quest as finished and gone from the panel.
            activeQuests.Do_RemoveValue(quest.identifier);
            finishedQuests.Do_AddValue(quest.identifier);
            do_BuildQuestUI();

            quest.onQuestFinished?.Invoke();
            Analytics.Do_LogQuestFinished(quest);

            // Chains quests: an empty or null nextQuest ends the chain, and any other ID becomes
            // triggerable and is queued with the questgiver.
            if (!string.IsNullOrEmpty(quest.nextQuest))
                Do_AddTriggerableQuest(quest.nextQuest);
        }

        public void Do_GiveTalentPoints()
        {
            // From hour 18 onward nothing is given: at 17:59 the points go out, at 18:00 they
            // don't.
            if (Singleton<TimeManager>.Instance.CurrentTime.Hour >= 18)
                return;

            get_QuestGiver().Do_GiveTalentPoints();
        }


        public void Do_MissingQuestFix()
        {
            // True when the ID is in any of the three lists, not only the active one.
            bool get_ContainsQuest(string id) => triggerableQuests.Get_ContainsValue(id) || activeQuests.Get_ContainsValue(id) || finishedQuests.Get_ContainsValue(id);

            //For each quest in the tutorial
            bool anyQuestIsActive = get_ContainsQuest("quest_tutorial1") ||
                get_ContainsQuest("quest_tutorial2") ||
                get_ContainsQuest("quest_tutorial3") ||
                get_ContainsQuest("quest_tutorial4") ||
                get_ContainsQuest("quest_tutorial5") ||
                get_ContainsQuest("quest_tutorial6");

            //If any of the tutorial quests is active, they aren't missing one, and we can return
            if (anyQuestIsActive)
                return;

            // Pension customer count decides where to restart: with none, the tutorial starts
            // again from quest_tutorial1.
            int pensionCount = CM.Instance.Get_CustomerCount(CustomerType.Pension);
            if (pensionCount == 0)
            {
                Do_AddTriggerableQuest("quest_tutorial1");
                return;
            }

            // With pension customers present, quest_tutorial1 is marked finished and the player
            // resumes at quest_tutorial2.
            finishedQuests.Do_AddValue("quest_tutorial1");
            Do_AddTriggerableQuest("quest_tutorial2");

            // The popup is shown only on this second path, not when restarting from
            // quest_tutorial1.
            Window_Popup.Show(LocString.SKIP("Stable Success heeft een grote nieuwe update! Hierdoor kan het voorkomen dat je weer opdrachten moet voltooien die je misschien al gedaan hebt. We snappen dat dit vervelend kan zijn en bedanken je voor je begrip."), false);
        }

        public void DEBUG_CompleteTutorial()
        {
            // Moves one quest to finished from wherever it is, adding it to the finished list only
            // if it is missing, so repeated calls leave no duplicates.
            void do_RemoveQuest(string questID)
			{
                triggerableQuests.Do_RemoveValue(questID);
                activeQuests.Do_RemoveValue(questID);

                if (!finishedQuests.Get_ContainsValue(questID))
                    finishedQuests.Do_AddValue(questID);
            }

            if (Get_IsTutorialFinished())
                return;

            // Clears the questgiver's queued quests before the six tutorial IDs are marked
            // finished.
            get_QuestGiver().Do_RemoveTriggerableQuests();

            do_RemoveQuest("quest_tutorial1");
            do_RemoveQuest("quest_tutorial2");
            do_RemoveQuest("quest_tutorial3");
            do_RemoveQuest("quest_tutorial4");
            do_RemoveQuest("quest_tutorial5");
            do_RemoveQuest("quest_tutorial6");

            do_BuildQuestUI();

            // The level-up and the three unlocks are granted once per call; the early return above
            // stops a second call after the tutorial is finished.
            LevelManager.Instance.Do_LevelUp();

            UnlockManager.Instance.Do_AddUnlock(UnlockType.Service_Delivery);
            UnlockManager.Instance.Do_AddUnlock(UnlockType.Service_Manure);
            UnlockManager.Instance.Do_AddUnlock(UnlockType.Customers_Pension);
        }

        public void On_StartOfDay(int day)
        {
            // Polling starts only when there are active quests; an empty list leaves it off.
            if (activeQuests.length > 0)
                do_StartGoalCheck();

            // Called for its side effect of fetching and caching the questgiver for the new day.
            get_QuestGiver();

            // Every triggerable quest is queued again, because the questgiver is fetched fresh
            // each day.
            do_CheckQuestGiver(triggerableQuests.value.ToArray());
        }

        public void On_EndOfDay(int day)
        {
            // Clearing the cache makes the next get_QuestGiver fetch the character again.
            questGiver = null;
            do_StopGoalCheck();
        }


        // METHODS - INTERNAL
        private CharacterInstance_Questgiver get_QuestGiver()
		{
            // The character is fetched only when none is cached, and the callback starts its
            // behaviour.
            if (questGiver == null)
			{
                questGiver = CharacterManager.Instance.Get_Character<CharacterInstance_Questgiver>(CharacterIdentity.Boss, (character) =>
                {
                    character.Do_StartBehaviour();
                });
			}

            return questGiver;
		}

        private void do_BuildQuestUI()
        {
            //First remove any incorrect quests from active quests
            List<string> toRemove = new List<string>(activeQuests.value);
            // The loop iterates over a copy, so removing invalid IDs from activeQuests doesn't
            // change the collection being enumerated.
            foreach(string q in toRemove)
            {
                if (Quest.Get_Quest(q) == null)
                    activeQuests.Do_RemoveValue(q);
            }

            // The loop below indexes listings at the same positions as activeQuests, so it relies
            // on this call leaving at least activeQuests.length listings.
            Recycler.MatchCount(activeQuests.length, 
                ref listings,
                listingPrefab,
                listingLayout.RectTransform
            );
            listingLayout.BuildLayout();

            // Listing i always mirrors active quest i, which lets the goal check map a listing
            // back to its quest.
            for (int i = 0; i < activeQuests.length; i++)
            {
                string questID = activeQuests.Get_Value(i);
                //If somehow the quest is invalid, this should not continue. We disable the UI object and just return
                if (!Quest.Get_Quest(questID, out Quest quest))
                {
                    listings[i].gameObject.SetActive(false);
                    continue;
                }

                listings[i].Do_SetListing(quest);
                // A hidden quest keeps its listing, only inactive, so the goal check still tests
                // and finishes it.
                listings[i].gameObject.SetActive(!quest.isHidden);
            }

            // The panel is shown whenever any listing exists, even if all of them are hidden
            // quests.
            uiBase.SetActive(listings.Count != 0);
            // Every rebuild resets the panel to its expanded state.
            do_SetIsShowing(true);

            // With no listings the polling stops and the end-of-frame sizing is skipped.
            if (listings.Count == 0)
            {
                do_StopGoalCheck();
                return;
            }

            // Restarting here replaces any running check, so exactly one routine is stored in
            // goalCheckRoutine.
            do_StartGoalCheck();

            //This is a little bit hacky, it makes sure sizing of the element is handled on the end of the frame so it is
            //possible to give priority to the UILayoutElements and thus their preferredHeight
            List<System.Action> recalculate = new List<System.Action>
            {
                new System.Action(() =>
                {
                    // Same steps as afk: size each listing, then lay out the column of listings.
                    foreach (QuestListing listing in listings)
                        listing.Do_CalculateSize();

                    listingLayout.BuildLayout();
                })
            };
            StartCoroutine(Coroutines.EndOfFrame(recalculate.ToArray()));
        }


        private void do_CheckQuestGiver(params string[] questIDs)
		{
            var questGiver = get_QuestGiver();

            foreach(var id in questIDs)
			{
                if (Quest.Get_Quest(id, out Quest quest))
                    questGiver.Do_AddQuestToQueue(quest);
            }
		}



        private void on_HideButton()
        {
            do_SetIsShowing(false);
        }

        private void on_ShowButton()
        {
            do_SetIsShowing(true);
        }

        private void do_SetIsShowing(bool isShowing)
        {
            // The two objects are always in opposite states.
            isShowingObject.SetActive(isShowing);
            isHidingObject.SetActive(!isShowing);
        }

        private void do_StopGoalCheck()
        {
            // Stopping is skipped when no routine has been started yet.
            if (goalCheckRoutine != null)
                StopCoroutine(goalCheckRoutine);
        }

        private void do_StartGoalCheck()
        {
            do_StopGoalCheck();

            // Stopping first keeps two checks from polling at the same time.
            goalCheckRoutine = StartCoroutine(routine_GoalCheck());
        }

        private IEnumerator routine_GoalCheck()
        {
            // Both waits are created once and reused on every yield, instead of allocating a new
            // one each time.
            WaitForSeconds smallWait = new WaitForSeconds(0.5f);
            WaitForSeconds bigWait = new WaitForSeconds(3f);

            while (true)
            {
                for (int i = 0; i < listings.Count; i++)
                {
                    // While time is paused, the loop waits in 0.5 second steps before each check.
                    while (Singleton<TimeManager>.Instance.IsTimePaused)
                        yield return smallWait;

                    // Each listing costs at least 0.5 seconds, so with two unfinished quests one
                    // pass takes about 1 second, followed by the 3 second pause.
                    if (!listings[i].Do_CheckIsQuestDone())
                    {
                        yield return smallWait;
                        continue;
                    }

                    yield return smallWait;
                    // Finishing rebuilds the UI, which stops the routine held in goalCheckRoutine
                    // and, if any quests remain, starts a new one.
                    Do_FinishQuest(listings[i].quest);
                }

                yield return bigWait;
            }
        }

        void afk()
		{
            // Sizes every listing, then rebuilds the outer layout so it uses their new heights.
            foreach (QuestListing listing in listings)
                listing.Do_CalculateSize();

            listingLayout.BuildLayout();
        }
    }
}
