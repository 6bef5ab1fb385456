/*
 * Spawns a customer into a slot, shows a blue exclamation and waits to be pressed. A timed action
 * scheduled on arrival makes the customer give up if nobody presses in time. The first press
 * cancels that timer and opens a dialogue. Its text depends on the customer type and, for horse
 * owners, on the horse count and the free stable capacity. The chosen option is recorded, and when
 * the dialogue ends the customer is accepted or declined with CustomerManager and despawns.
 */
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class CharacterInstance_Customer_Request : CharacterInstance_Customer {
        /// <summary>
        /// Set at the start of the request and never reset, so at most one request dialogue opens
        /// per instance.
        /// </summary>
        private bool hasRequested = false;

        public override void Do_StartBehaviour() {
            Do_Spawn(true, on_SlotReached);
        }

        private void on_SlotReached() {
            this.CharacterModel.Do_SetInteractable(true);
            this.CharacterModel.Do_SetExclemationState(ExclemationState.Blue);

            // Wait for 18 - 72 minute steps, depending on the customer's difficulty
            var time = new GameTime(Singleton<TimeManager>.Instance.CurrentTime.Hour, Singleton<TimeManager>.Instance.CurrentTime.MinuteStep);
            // Mathf.Lerp clamps the difficulty fraction to 0..1, so the wait runs from 18 to 72
            // steps; a difficulty of 0.5 gives 45 steps.
            var minutesPassed = Mathf.RoundToInt(Mathf.Lerp(18, 72, this.customer.CustomerDifficulty.PercentageValue));
            time.Do_AddMinuteSteps(minutesPassed);
            // The token is kept so a press can cancel the timeout before it fires.
            timedActionToken = Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(time, on_RequestTimeOut);
        }

        /// <summary>
        /// Runs only if nobody pressed in time. The customer is reported as ignored rather than
        /// declined, then despawns.
        /// </summary>
        private void on_RequestTimeOut() {
            this.CharacterModel.Do_SetInteractable(false);
            this.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
            Singleton<CustomerManager>.Instance.Do_IgnoreNewCustomer(this.customer);
            Do_Despawn();
        }

        private void do_Request() {
            this.hasRequested = true;
            // The timeout is cancelled before the dialogue opens, so it cannot despawn the
            // customer mid-conversation.
            TimedActionToken.Do_Cancel(ref timedActionToken);

            this.CharacterModel.Do_SetInteractable(false);
            this.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);

            // Shared by both local functions below: optionSelected writes it and dialogueFinished
            // reads it. It stays false if no option is chosen.
            var isAcceptingCustomer = false;
            // This exact yesOption instance is what optionSelected compares against, so only
            // picking it counts as acceptance.
            var yesOption = new DialogueOption(new LocString("Localization", "[YES]"), new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RESPONSE_YES]")));
            var noOption = new DialogueOption(new LocString("Localization", "[NO]"), new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RESPONSE_NO]")));
           
            Dialogue dialogue;

            // Riders just mean for the player to take their jumper
            if (this.customer.CustomerType == CustomerType.Rider) {
                dialogue = new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RIDER_0]"));
                dialogue.playerResponses.Add(yesOption);
                dialogue.playerResponses.Add(noOption);
            }
            // Horse owners from pension services
            else {
                var horseCount = this.customer.HorseCount;
                var availableHorseCapacity = Singleton<BuildingManager>.Instance.Get_AvailableHorseCapacity();

                // Choose the intro by horse count
                dialogue = new Dialogue(
                    horseCount == 1 ? new LocString("Localization_Customers", "[CUSTOMER_REQUEST_PENSION_SINGLE_0]") 
                    : new LocString("Localization_Customers", "[CUSTOMER_REQUEST_PENSION_PLURAL_0]", customer.HorseCount.ToString())
                );

                // When the horses exceed free capacity, e.g. 3 horses and room for 2, the only
                // choice is a full option. It is not yesOption, so the dialogue always ends in a
                // decline.
                if (horseCount > availableHorseCapacity) {
                    var response = new DialogueOption(
                        new LocString("Localization_Customers", "[CUSTOMER_REQUEST_OPTION_FULL]"),
                        new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RESPONSE_NO]"))
                    );

                    dialogue.playerResponses.Add(response);
                }
                else {
                    dialogue.playerResponses.Add(yesOption);
                    dialogue.playerResponses.Add(noOption);
                }
            }

            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, dialogueFinished, false, optionSelected);

            // -------------- LOCAL METHODS -------------- //

            // Called when the dialogue has finished playing
            void dialogueFinished() {
                // If the player accepted - call the customer manager, otherwise; call the rejected method (and then despawn after that)
                if (isAcceptingCustomer) {
                    // Both arguments of the accept callback are ignored; the customer despawns
                    // only once the manager calls back.
                    Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(this.customer, (_, __) => Do_Despawn());
                }
                else {
                    // A decline despawns immediately, without waiting for the manager.
                    Singleton<CustomerManager>.Instance.Do_DeclineNewCustomer(this.customer);
                    Do_Despawn();
                }
            }

            // Called when the player has chosen an option
            void optionSelected(DialogueOption response) {
                // Any option other than yesOption, including noOption and the full option, leaves
                // the customer refused.
                isAcceptingCustomer = (response == yesOption);
            }
        }

        public override void On_Pressed() {
            // Presses after the first request are ignored.
            if (hasRequested) {
                return;
            }

            do_Request();
        }
    }
}
