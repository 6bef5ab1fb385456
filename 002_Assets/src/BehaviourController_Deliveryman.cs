/*
 * Scripts a delivery visit. The character spawns, becomes interactable and shows an opening
 * dialogue chosen by isSpeedDelivery. It then loops over storages: do_FindNextStorage sends it to
 * storages holding the type of the last remaining delivery. on_StorageReached unloads as much as
 * fits, turns toward the building, waits four seconds and calls do_FindNextStorage again. When no
 * deliveries remain, a closing dialogue is set and the character despawns.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
	public class BehaviourController_Deliveryman : BehaviourController
	{
		private bool isSpeedDelivery;
		private List<Delivery> deliveries;
		
		public BehaviourController_Deliveryman(CharacterInstance character, bool isSpeedDelivery, IEnumerable<Delivery> deliveries) : base(character)
		{
			this.isSpeedDelivery = isSpeedDelivery;
			this.deliveries = deliveries.ToList();
		}

		public override void Do_StartBehaviour()
		{
			do_EnqueueBehaviour(
				new Behaviour_Spawn(false),
				Behaviour_Action.SetInteractable(true),
				Behaviour_Action.SetDialogue(
					get_Dialogue1()),
				new Behaviour_Action(do_FindNextStorage)
			);
		}

		private Dialogue get_Dialogue1()
		{
			return new Dialogue(isSpeedDelivery ? 
					new LocString("Localization_Events", "[DELIVERY_DIALOGUE_0]") : 
					new LocString("Localization_Events", "[DELIVERY_DIALOGUE_1]"));
		}

		private Dialogue get_Dialogue2()
		{
			return new Dialogue(
				new LocString("Localization_Events", "[DELIVERY_DIALOGUE_3]"));
		}

		private void do_FindNextStorage()
		{
			if (deliveries.Count == 0)
			{
				do_EnqueueBehaviour(
					Behaviour_Action.SetDialogue(get_Dialogue2()),
					new Behaviour_Despawn()
				);
				return;
			}

			// The target type comes from the last entry in the list, so deliveries are served from
			// the end.
			var currentStorageType = deliveries.Last().type;

			var storageList = BuildingManager.Instance.Get_Storages(currentStorageType);
			do_EnqueueBehaviour(
				new Behaviour_FindBuilding(storageList.ToArray(),
					on_StorageReached)
			);
		}

		private void on_StorageReached(Instance_Building building)
		{
			// A building that is not a storage enqueues nothing further, so the visit stops at
			// this point.
			if (!(building is Instance_Storage storage)) return;
			
			for (int i = 0; i < deliveries.Count; i++)
			{
				if (storage.CapacityLeft == 0)
				{
					break;
				}
				if (storage.StoredType == deliveries[i].type)
				{
					if (storage.CapacityLeft >= deliveries[i].amount)
					{
						storage.Do_AddResource(deliveries[i].amount);
						// The i-- undoes the index shift from RemoveAt, so the entry that slides
						// into slot i is still checked.
						deliveries.RemoveAt(i--);
					}
					else
					{
						// Partial fill: with 5 capacity left and an amount of 8, the storage gets
						// 5 and 3 stay in the list. The loop then breaks because the storage is
						// full.
						int capacityLeft = storage.CapacityLeft;
						storage.Do_AddResource(capacityLeft);
						deliveries[i].amount -= capacityLeft;
						break;
					}
				}
			}

			do_EnqueueBehaviour(
				new Behaviour_Turn(building.Movement.Get_MiddlePoint()),
				new Behaviour_Wait(4f),
				new Behaviour_Action(do_FindNextStorage)
			);
		}
	}
}
