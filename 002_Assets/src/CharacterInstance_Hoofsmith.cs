/*
 * Runs a hoofsmith visit. Horse IDs are grouped into one HorseCareVisit per stable and queued. On
 * behaviour start, the hoofsmith spawns without interaction and walks to each queued stable in
 * turn. At each stable it hides, cares for one horse every 5 seconds, and then moves on. It
 * despawns when the queue empties. Do_FinishQueue applies care at once to every visit still
 * waiting in the queue.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace SELTAVEL
{
	public class CharacterInstance_Hoofsmith : CharacterInstance_Human
	{
		private Queue<HorseCareVisit> queue = new Queue<HorseCareVisit>();
		private HorseCareVisit currentVisit;

		public void Do_SetHorses(IEnumerable<ID> horses)
		{
			List<HorseCareVisit> visits = new List<HorseCareVisit>();

			// Horses are grouped by a linear search over visits, and stables keep the order in
			// which their first horse appeared.
			foreach (ID horseID in horses)
			{
				MiriNor.Singleton<HorseManager>.Instance.Get_Instance(horseID, out Instance_Horse horse);
				HorseData_Stabled data = horse.Get_HorseData();
				horse.Get_Stable(out var stable);

				HorseCareVisit visit = null;
				foreach (var v in visits)
				{
					if (v.stable == stable)
					{
						visit = v;
						break;
					}
				}

				if (visit == null)
				{
					visit = new HorseCareVisit
					{
						stable = stable
					};
					visits.Add(visit);
				}

				visit.horses.Add(data);
			}

			// New visits are appended behind any already queued.
			foreach (var v in visits)
			{
				queue.Enqueue(v);
			}
		}

		public override void Do_StartBehaviour()
		{
			CharacterModel.Do_SetInteractable(false);
			// do_WalkToNext runs once the spawn completes, and it starts the queue.
			Do_Spawn(false, do_WalkToNext);

			MiriNor.Singleton<ScheduleManager_Hoofsmith>.Instance.Do_LogVisit();
		}

		public void Do_FinishQueue()
		{
			// Only visits still in the queue are handled here; currentVisit has already been
			// dequeued and is not touched.
			while (queue.Count > 0)
			{
				HorseCareVisit visit = queue.Dequeue();
				foreach (HorseData_Stabled horseData in visit.horses)
				{

					horseData.Do_SpecialistCare(HorseCareType.HoofSmith);
					MiriNor.Singleton<ScheduleManager_Hoofsmith>.Instance.Do_LogHorse();
				}
			}
		}

		public override void Do_OpenCasualDialogue()
		{
			string locKey = isLeaving ? "[HOOFSMITH_VISIT_DONE]" : "[HOOFSMITH_VISIT_WORKING]";
			Dialogue d = new Dialogue(
				new LocString("Localization_Events", locKey)
			);

			MiriNor.Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, d);
		}

		private void do_WalkToNext()
		{
			CharacterModel.Do_SetVisible(true);
			CharacterModel.Do_SetInteractable(true);

			// reached the end
			if (queue.Count == 0)
			{
				Do_Despawn();
				return;
			}

			currentVisit = queue.Dequeue();
			// A failed walk also calls do_WalkToNext, so an unreachable stable is skipped without
			// its horses being cared for.
			do_WalkToBuilding(_ => on_StableReached(), do_WalkToNext,
				currentVisit.stable
			);
		}

		private void on_StableReached()
		{
			// The hoofsmith is hidden and non-interactive while inside the stable; do_WalkToNext
			// restores both.
			CharacterModel.Do_SetVisible(false);
			CharacterModel.Do_SetInteractable(false);
			do_HandleHorse(0);
		}

		private void do_HandleHorse(int index)
		{
			// Once the index passes the last horse, the hoofsmith moves on to the next stable.
			if (index >= currentVisit.horses.Count)
			{
				do_WalkToNext();
				return;
			}

			// Care is applied first, and then a 5 second wait, run as the model's Behaviour
			// routine, leads to the next horse.
			currentVisit.horses[index].Do_SpecialistCare(HorseCareType.HoofSmith);
			MiriNor.Singleton<ScheduleManager_Hoofsmith>.Instance.Do_LogHorse();

			System.Collections.IEnumerator handleRoutine = MiriNor.Singleton<TimeManager>.Instance.Routine_InvokeAction(
				5f,
				() =>
				{
					do_HandleHorse(index + 1);
				}
			);

			CharacterModel.Do_PlayRoutine(CharacterModel.RoutineType.Behaviour, handleRoutine);
		}
	}
}
