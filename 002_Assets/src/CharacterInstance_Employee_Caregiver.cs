/*
 * Simulates a caregiver's shift as a chain of callbacks. Horses are tallied per stable. If the
 * tally is empty at behaviour start, a no-work dialogue is shown until 19:00. Otherwise the
 * employee spawns, and each round visits hay storage, the stable, manure storage, straw storage
 * and the stable again. At each stop it waits game minute steps scaled by that stable's horse
 * count. Missing storage types are skipped, and a failed path shows an error and despawns. Once
 * every stable is done, the employee is marked finished and despawns, which switches the casual
 * dialogue.
 */
using System.Linq;
using System.Collections.Generic;

namespace SELTAVEL
{
	public class CharacterInstance_Employee_Caregiver : CharacterInstance_Employee
	{
		#region variables
		/// <summary>
		/// This holds the stable being worked this round and its horse count, taken from
		/// sim_care_stablesToVisit when the round starts.
		/// </summary>
		private KeyValuePair<Instance_Stable, int> sim_care_currentStable;
		private bool isFinished;
		/// <summary>
		/// This maps each stable to the number of horses added for it; entries are removed as
		/// rounds begin.
		/// </summary>
		private Dictionary<Instance_Stable, int> sim_care_stablesToVisit = new Dictionary<Instance_Stable, int>();
		#endregion

		#region public methods
		public bool Do_AddHorseToCareFor(Instance_Horse horse)
		{
			// A horse without a stable is refused and returns false.
			if (!horse.Get_Stable(out Instance_Stable stable)) return false;
			
			if (sim_care_stablesToVisit.ContainsKey(stable))
			{
				sim_care_stablesToVisit[stable]++;
				return true;
			}
			
			sim_care_stablesToVisit.Add(stable, 1);
			return true;
		}
		/// <summary>
		/// Use Do_AddHorseToCareFor for adding instead.
		/// </summary>
		[System.Obsolete]
		public void Do_SetHorsesToCareFor(IEnumerable<Instance_Horse> horses)
		{
			foreach (Instance_Horse horse in horses)
				Do_AddHorseToCareFor(horse);
		}
		#endregion

		#region public override
		public override void Do_StartBehaviour()
		{
            if (sim_care_stablesToVisit.Count > 0)
			{
                Do_Spawn(false, sim_care_EntranceReached);
			}
			else
			{
                Do_DialogueRoutine(
					new Dialogue(new LocString("Localization_Employees", "[EMPLOYEE_NOWORK]")),
					ExclemationState.Orange, null, null, null, new GameTime(19, 0), true);
            }
		}

		public override void Do_OpenCasualDialogue()
		{
			// d is reused. Each option captures the response dialogue before d is reassigned, so
			// the final d is the root with two options, each leading to its own response.
			Dialogue d;
			if (isFinished)
			{
				d = new Dialogue(
						new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_FINISHED]")
					);
			}
			else
			{
				d = new Dialogue(
						new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_QUESTION_RESPONSE_CAREGIVER]")
					);
				DialogueOption question = new DialogueOption(
						new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_QUESTION]"),
						d
					);

				d = new Dialogue(
						new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_CANCEL_RESPONSE_CAREGIVER]")
					);
				DialogueOption cancel = new DialogueOption(
						new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_CANCEL]"),
						d
					);

				d = new Dialogue(
						new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_DIALOGUE_CAREGIVER]"),
						question, cancel
					);
			}
			
			MiriNor.Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, d);
		}

		public override void Do_OpenInfoWindow()
		{
			MiriNor.Singleton<WindowManager>.Instance.Do_AddWindow<Window_Employee>()
				.Do_SetWindow(this);
		}
		#endregion

		#region private
		private void sim_care_EntranceReached()
		{
			CharacterModel.Do_SetInteractable(true);
			sim_care_StartRound();
		}

		private void sim_care_StartRound()
		{
			if (sim_care_stablesToVisit.Count == 0)
			{
				sim_care_Finished();
				return;
			}

			// Which stable comes next follows the dictionary's enumeration order.
			sim_care_currentStable = sim_care_stablesToVisit.First();
			// The stable is removed before its round starts, so a failure partway through does not
			// return to it.
			sim_care_stablesToVisit.Remove(sim_care_currentStable.Key);

			sim_care_One_HayStorage();
		}

		private void sim_care_One_HayStorage()
		{
			IEnumerable<Instance_Storage> storages = MiriNor.Singleton<BuildingManager>.Instance.Get_Storages(StorageType.Hay);
			// With no hay storage, the round goes straight to the stable.
			if (FrankUtility.Get_IsEmptyCollection(storages))
			{
				sim_care_Two_Stable();
				return;
			}

			do_WalkToBuilding(
				building =>
				{
					// Waits scale with the horse count. With 3 horses, the stops take 3, 6
					// (hidden), 3, 3 and 3 (hidden) minute steps, which is 18 per round.
					sim_WaitMinuteSteps(sim_care_currentStable.Value, false, sim_care_Two_Stable);
				},
				() =>
				{
					do_DisplayError(
						new LocString("Localization_Employees", "[EMPLOYEE_ERROR_PATHFINDING_HAY]")
					);
				},
				storages.ToArray()
			);
		}

		private void sim_care_Two_Stable()
		{
			do_WalkToBuilding(
				building => sim_WaitMinuteSteps(sim_care_currentStable.Value * 2, true, sim_care_Three_ManureStorage),
				() =>
				{
					do_DisplayError(
						new LocString("Localization_Employees", "[EMPLOYEE_ERROR_PATHFINDING_STABLE]")
					);
				},
				sim_care_currentStable.Key
			);
		}

		private void sim_care_Three_ManureStorage()
		{
			IEnumerable<Instance_ManureStorage> storages = MiriNor.Singleton<BuildingManager>.Instance.Get_Buildings<Instance_ManureStorage>();
			// A null or empty result skips manure and moves to straw.
			if (storages is null || storages.Count() == 0)
			{
				sim_care_Four_StrawStorage();
				return;
			}

			do_WalkToBuilding(
				building =>
				{
					sim_WaitMinuteSteps(sim_care_currentStable.Value, false, sim_care_Four_StrawStorage);
				},
				() =>
				{
					do_DisplayError(
						new LocString("Localization_Employees", "[EMPLOYEE_ERROR_PATHFINDING_MANURE]")
					);
				},
				storages.ToArray()
			);
		}

		private void sim_care_Four_StrawStorage()
		{
			IEnumerable<Instance_Storage> storages = MiriNor.Singleton<BuildingManager>.Instance.Get_Storages(StorageType.Straw);
			if (storages is null || storages.Count() == 0)
			{
				sim_care_Five_Stable();
				return;
			}

			do_WalkToBuilding(
				building =>
				{
					sim_WaitMinuteSteps(sim_care_currentStable.Value, false, sim_care_Five_Stable);
				},
				() =>
				{
					do_DisplayError(
						new LocString("Localization_Employees", "[EMPLOYEE_ERROR_PATHFINDING_STRAW]")
					);
				},
				storages.ToArray()
			);
		}

		private void sim_care_Five_Stable()
		{
			do_WalkToBuilding(
				building => sim_WaitMinuteSteps(sim_care_currentStable.Value, true, sim_care_StartRound),
				() =>
				{
					do_DisplayError(
						new LocString("Localization_Employees", "[EMPLOYEE_ERROR_PATHFINDING_STABLE]")
					);
				},
				sim_care_currentStable.Key
			);
		}

		private void sim_care_Finished()
		{
			// The pending timed action is cancelled before despawning.
			timedActionToken?.Do_Cancel();
			isFinished = true;
			Do_Despawn();
		}
		#endregion
	}
}
