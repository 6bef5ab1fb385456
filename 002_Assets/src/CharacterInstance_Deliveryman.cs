/*
 * A delivery character that collects deliveries and greets the player with a dialogue and a blue
 * exclamation. When the dialogue ends or times out, it saves the deliveries and opens selectors,
 * first for hay and then for straw. Deliveries accumulate across calls until the character is
 * leaving, and the speed flag is combined by OR.
 */
using System.Collections.Generic;
using UnityEngine;
using MiriNor;

namespace SELTAVEL {
    public class CharacterInstance_Deliveryman : CharacterInstance_Human {
        private List<Delivery> deliveries = new List<Delivery>();
        /// <summary>
        /// Sticky: once any added batch is a speed delivery it stays true.
        /// </summary>
        private bool isSpeedDelivery = false;

        public bool Get_IsSpeedDelivery() => isSpeedDelivery;

        public bool Do_AddDeliveries(bool isSpeedDelivery, IEnumerable<Delivery> deliveries) {
            // Refused once leaving, and the caller learns this from the false return.
            if(isLeaving) {
                return false;
            }

            // For example, false then true gives true, and true then false stays true.
            this.isSpeedDelivery |= isSpeedDelivery;
            this.deliveries.AddRange(deliveries);
            return true;
        }

        public override void Do_StartBehaviour() {
            this.isLeaving = false;

            // The dialogue text is chosen from the speed flag at start. Finishing the dialogue and
            // timing out both lead to do_Deliver, so the deliveries are handed over either way.
            Do_DialogueRoutine(
                get_Dialogue(this.isSpeedDelivery),
                ExclemationState.Blue,
                do_Deliver,
                optionCallback: null,
                timeOutCallback: do_Deliver,
                returnTime: new GameTime(19, 00)
            );

            return;
        }

        private Dialogue get_Dialogue(bool isSpeedDelivery) {
            return new Dialogue(isSpeedDelivery ? new LocString("Localization_Events", "[DELIVERY_DIALOGUE_0]") : new LocString("Localization_Events", "[DELIVERY_DIALOGUE_1]"));
        }

        private void do_Deliver() {
            // The deliveries are saved before the amounts are summed or any selector opens.
            Singleton<ScheduleManager_Delivery>.Instance.Do_SaveDelivery(isSpeedDelivery, this.deliveries);

            var hayAmount = 0;
            var strawAmount = 0;

            // Only hay and straw are summed, and other storage types are ignored. For example, hay
            // 10, hay 5 and straw 3 give 15 hay and 3 straw.
            foreach (var delivery in deliveries) {
                if (delivery.type == StorageType.Hay) {
                    hayAmount += delivery.amount;
                }
                else if (delivery.type == StorageType.Straw) {
                    strawAmount += delivery.amount;
                }
            }

            // With no hay the hay selector is skipped and the straw step runs directly; if both
            // sums are zero, nothing opens.
            if (hayAmount == 0) {
                showStrawSelector();
                return;
            }

            Debug.Log($"Delivering {hayAmount} hay");
            Debug.Log($"Delivering {strawAmount} straw");

            // Both selector callbacks lead to the straw step, so straw follows hay whichever
            // callback the selector raises.
            Singleton<DeliverySelector>.Instance.Do_StartSelector(hayAmount, StorageType.Hay, showStrawSelector, showStrawSelector);

            void showStrawSelector() {
                // The straw total is captured from the enclosing method; zero straw ends the chain
                // after hay.
                if (strawAmount == 0) {
                    return;
                }

                Singleton<DeliverySelector>.Instance.Do_StartSelector(strawAmount, StorageType.Straw, null, null);
            }
        }
    }
}
