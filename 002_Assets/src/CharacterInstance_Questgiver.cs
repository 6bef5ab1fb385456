/*
 * Runs the quest-giver NPC, who hands out queued quests and talent-point prompts and shows a
 * marker when he has something to offer. Quests are queued through Do_AddQuestToQueue. On_Pressed
 * and do_CheckState use the same priority: unclaimed talent points first, then the buy-an-unlock
 * reminder, then the next quest. do_CheckState shows that choice as a marker color, and On_Pressed
 * plays the matching dialogue. isInteracting blocks a second press and marker updates until the
 * dialogue's end callback clears it and refreshes the marker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
	public class CharacterInstance_Questgiver : CharacterInstance_Human
	{
		/// <summary>
		/// Quests waiting to be offered, in FIFO order, with identifiers unique among the queued
		/// entries.
		/// </summary>
		private Queue<Quest> startQuestQueue = new Queue<Quest>();

		/// <summary>
		/// Set once spawning finishes; marker updates wait until then, because the model only
		/// becomes interactable at that point.
		/// </summary>
		private bool hasSpawned;
		private bool isInteracting;
		

		#region Properties
		public override bool Get_CanOpenUnlocksWindow()
		{
			return true;
		}
		#endregion

		#region Public API
		public void Do_AddQuestToQueue(Quest quest)
		{
			// The duplicate check only covers quests still queued, so a quest that was already
			// dequeued can be added again.
			Debug.Log("Adding new quest: " + quest.identifier);
			foreach (Quest otherQuest in startQuestQueue)
			{
				if (otherQuest.identifier == quest.identifier)
				{
					return;
				}
			}
			
			startQuestQueue.Enqueue(quest);

			// Before spawning the quest is only queued; on_Spawned refreshes the marker later.
			if (!hasSpawned) return;
			if (CharacterModel == null) return;
			
			do_CheckState();
		}

		public override void Do_StartBehaviour()
		{
			CharacterModel.Do_SetInteractable(false);
			Do_Spawn(true, on_Spawned);
		}

		public void Do_GiveTalentPoints()
		{
			// Sets the blue marker directly, without going through the do_CheckState priority.
			CharacterModel.Do_SetExclemationState(ExclemationState.Blue);
		}

		public void Do_RemoveTriggerableQuests()
		{ 
			// Drops all pending quests; the marker is recomputed the next time do_CheckState runs.
			startQuestQueue.Clear();
		}
		#endregion

		#region Override
		public override void On_Pressed()
		{
			// Stops a repeat press while the camera turn or a dialogue is still in progress.
			if (isInteracting) return;
			isInteracting = true;
			
			Quest quest = null;
			CameraControls.Instance.Do_LookAtTransform(CharacterModel.transform, 0.9f, 1.0f, EaseType.Mild, CalculateType.Smart);
			// The phase is chosen only after the 0.5 turn finishes, so the talent-point and queue
			// state is read at that moment, not at the press.
			do_TurnToCamera(0.5f, () =>
			{
				//First check talent points
				if (Singleton<UnlockManager>.Instance.UnclaimedTalentPoints > 0)
				{
					do_ClaimPointsPhase();
					return;
				}
				
				//Then check point reminder
				if (get_ShouldGiveTalentPointReminder())
				{
					do_TalentPointReminderPhase();
					return;
				}
				
				//Then try and get next available quest
				if (startQuestQueue.Count > 0)
				{
					do_StartQuestPhase();
					return;
				}

				// With nothing to offer, the lock is released at once and the context menu opens
				// with the marker cleared.
				isInteracting = false;
				Singleton<CharacterContextMenu>.Instance.Do_ShowContextMenu(this);
				CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
			});
			return;

			//Claim talent points
			void do_ClaimPointsPhase()
			{
				// The count is read before claiming, so the dialogue shows how many points were
				// just claimed.
				int unclaimedPoints = Singleton<UnlockManager>.Instance.UnclaimedTalentPoints;
				Singleton<UnlockManager>.Instance.Do_ClaimTalentPoints();
				// Marking the reminder also sets the reminder timer, so
				// get_ShouldGiveTalentPointReminder stays false for the following days.
				Singleton<UnlockManager>.Instance.Do_MarkTalentPointReminder();
				Dialogue yesResponse = new Dialogue(new LocString("Localization_Quests", "[CLAIM_TALENTPOINTS_YES_RESPONSE]"));
				DialogueOption yesOption = new DialogueOption(new LocString("Localization", "[YES]"), yesResponse);
				Dialogue noResponse = new Dialogue(new LocString("Localization_Quests", "[CLAIM_TALENTPOINTS_NO_RESPONSE]"));
				DialogueOption noOption = new DialogueOption(new LocString("Localization", "[NO]"), noResponse);
				Dialogue dialogue = new Dialogue(new LocString("Localization_Quests", "[CLAIM_TALENTPOINTS]", unclaimedPoints.ToString()), yesOption, noOption);
				DialogueOption selectedOption = null;
				Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, () =>
				{
					isInteracting = false;
					do_CheckState();
					// The unlocks window opens only when the recorded choice is the yes option; no
					// or no choice just ends the talk.
					if (selectedOption != yesOption) return;
					Singleton<WindowManager>.Instance.Do_AddWindow<Window_Unlocks>();
				}, true, option =>
				{
					selectedOption = option;
				});
			}

			//Talent point reminder
			void do_TalentPointReminderPhase()
			{
				// Unlike the claim phase, this shows the total TalentPoints available to spend,
				// not unclaimed ones.
				int points = Singleton<UnlockManager>.Instance.TalentPoints;
				Singleton<UnlockManager>.Instance.Do_MarkTalentPointReminder();
				Dialogue yesResponse = new Dialogue(new LocString("Localization_Quests", "[CLAIM_TALENTPOINTS_YES_RESPONSE]"));
				DialogueOption yesOption = new DialogueOption(new LocString("Localization", "[YES]"), yesResponse);
				Dialogue noResponse = new Dialogue(new LocString("Localization_Quests", "[CLAIM_TALENTPOINTS_NO_RESPONSE]"));
				DialogueOption noOption = new DialogueOption(new LocString("Localization", "[NO]"), noResponse);
				Dialogue dialogue = new Dialogue(new LocString("Localization_Quests", "[CLAIM_TALENTPOINTS_REMINDER]", points.ToString()), yesOption, noOption);
				DialogueOption selectedOption = null;
				Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, () =>
				{
					isInteracting = false;
					do_CheckState();
					if (selectedOption != yesOption) return;
					Singleton<WindowManager>.Instance.Do_AddWindow<Window_Unlocks>();
				}, true, option =>
				{
					selectedOption = option;
				});
			}
			
			//Show next quest
			void do_StartQuestPhase()
			{
				// The quest leaves the queue when its dialogue starts, but QuestManager accepts it
				// only when the dialogue ends.
				quest = startQuestQueue.Dequeue();
				Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, quest.dialogue, () =>
				{
					isInteracting = false;
					Singleton<QuestManager>.Instance.Do_AcceptQuest(quest);
					// The marker refresh waits 1.0 after acceptance.
					do_Delay(1.0f, do_CheckState);
				}, true, null);
			}
		}
		
		public override void Do_OpenCasualDialogue()
		{
			// Before the tutorial is finished, the knowledge-points line explains that unlocks are
			// locked, and choosing it opens nothing.
			string phrase = Singleton<QuestManager>.Instance.Get_IsTutorialFinished()
				? "[QUEST_CASUALDIALOGUE_KNOWLEDGEPOINTS]"
				: "[QUEST_CASUALDIALOGUE_UNLOCKS_LOCKED]";
			Dialogue pointsDialogue = new Dialogue(new LocString("Localization_Quests", phrase));
			DialogueOption knowledgePointsOption = new DialogueOption(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_KNOWLEDGEPOINTS_OPTION]"), pointsDialogue);
			
			Dialogue todoDialougue = null;
			// The to-do answer uses, in order: the first active quest's dialogue, a prompt to buy
			// remaining unlocks, or the end-goal line once every unlock is owned.
			if (Singleton<QuestManager>.Instance.Get_HasActiveQuests())
			{
				todoDialougue = Quest.Get_Quest(Singleton<QuestManager>.Instance.Get_FirstActiveQuest()).dialogue;
			}
			else if (!Singleton<UnlockManager>.Instance.Get_HasAllUnlocks())
			{
				todoDialougue = new Dialogue(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_TODO_UNLOCKS]"));
			}
			else
			{
				todoDialougue = new Dialogue(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_TODO_ENDGOAL]"));
			}
			DialogueOption todoOption = new DialogueOption(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_TODO_OPTION]"), todoDialougue);
			
			Dialogue portfolioDialogue = new Dialogue(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_PORTFOLIO]"));
			DialogueOption portfolioOption = new DialogueOption(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_PORTFOLIO_OPTION]"), portfolioDialogue);
			
			// Integer Random.Range excludes the upper bound, so tip keys 0 to 9 can come up.
			int random = UnityEngine.Random.Range(0, 10);
			Dialogue tipDialogue = new Dialogue(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_TIP_" + random + "]"));
			DialogueOption tipOption = new DialogueOption(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE_TIP_OPTION]"), tipDialogue);

			DialogueOption selectedOption = null;
			Dialogue dialogue = new Dialogue(new LocString("Localization_Quests", "[QUEST_CASUALDIALOGUE]"), portfolioOption, knowledgePointsOption, todoOption, tipOption);
			Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, () =>
			{
				if (selectedOption == knowledgePointsOption)
				{
					if (Singleton<QuestManager>.Instance.Get_IsTutorialFinished())
					{
						Do_OpenUpgradeWindow();
					}
				}
			}, true, 
			option =>
			{
				selectedOption = option;
			});
		}

		private bool get_ShouldGiveTalentPointReminder()
		{ 
			//Bigger than last add reminder
			if (Singleton<TimeManager>.Instance.CurrentDay - Singleton<UnlockManager>.Instance.LastTalentPointReminder <= 3) return false;

			int points = Singleton<UnlockManager>.Instance.TalentPoints;
			int level = Singleton<LevelManager>.Instance.Get_Level();
			
			//Check if there are unlocks that can be bought
			IEnumerable<UnlockTier> purchasableTiers = Unlock.Get_PurchaseableUnlocks();
			foreach (UnlockTier purchasableTier in purchasableTiers)
			{
				// Tiers above the player's level are ignored, even if their unlocks would be
				// affordable.
				if (level < purchasableTier.minimumLevel) continue;
				
				foreach (Unlock unlock in purchasableTier.requiredUnlocks)
				{
					if (Singleton<UnlockManager>.Instance.Get_HasUnlock(unlock.unlockType)) continue;
					// True as soon as any unowned unlock in an open tier costs no more than the
					// current points; a cost of 5 with 5 points counts.
					if (unlock.tokenCost <= points) return true;
				}
			}
			return false;
		}
		#endregion

		#region Private API
		private void on_Spawned()
		{
			CharacterModel.Do_SetInteractable(true);
			hasSpawned = true;
			do_CheckState();
		}

		private void do_CheckState()
		{
			// While a dialogue is running, the marker is left alone; the dialogue's end callback
			// calls this again.
			if (isInteracting) return;
			
			// Blue is used both for unclaimed points and for the reminder, so the marker alone
			// doesn't tell which phase a press will start.
			if (Singleton<UnlockManager>.Instance.UnclaimedTalentPoints > 0)
			{
				//Send reminder that you have talent points
				CharacterModel.Do_SetExclemationState(ExclemationState.Blue);
				return;
			}

			if (get_ShouldGiveTalentPointReminder())
			{
				//Send reminder that you should buy an unlock
				CharacterModel.Do_SetExclemationState(ExclemationState.Blue);
				return;
			}
			
			if (startQuestQueue.Count > 0)
			{
				//Set exclemark to yellow because you can start a quest
				CharacterModel.Do_SetExclemationState(ExclemationState.Yellow);
				return;
			}
			
			CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
		}
		#endregion
	}
}
