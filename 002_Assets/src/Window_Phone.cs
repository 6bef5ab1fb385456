/*
 * Runs the in-game phone, through which the player calls five characters and books, changes or
 * cancels their visits. Each button closes the window and builds a branching Dialogue from that
 * character's schedule manager state: busy today, visit booked for tomorrow, or nothing booked.
 * The Dialogue plays through the AvatarSpeech singleton. The realtor call acts inside the option
 * callback. The other calls store the picked option in a local, then act in a local function
 * passed as the fourth argument, which for the doctor, hoofsmith and manureman may first await a
 * selection window. Every booking targets the current day plus one.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Phone : Window
    {
        // OVERRIDES ///////////////////////////////////////////////////////////
        protected override void Awake()
        {
            // The base setup runs first, then each button is wired once to its call handler for
            // the life of this window.
            base.Awake();
            this.realtorButton.onInteracted.AddListener(on_CallRealtor);
            this.doctorButton.onInteracted.AddListener(on_CallDoctor);
            this.hoofSmithButton.onInteracted.AddListener(on_CallHoofSmith);
            this.grandmaButton.onInteracted.AddListener(on_CallGrandma);
            this.manuremanButton.onInteracted.AddListener(on_CallManureman);
        }

        public override void Do_ShowWindow(Boolean delay, Boolean animateFromUp)
        {
            // The realtor's lock state is re-read on every show. An unlock therefore takes effect
            // the next time the phone opens. The other four buttons are not gated here.
            base.Do_ShowWindow(delay, animateFromUp);
            this.realtorButton.Do_SetInputEnabled(Singleton<ScheduleManager_Realtor>.Instance.Get_IsUnlocked());
        }

        // CALLBACKS ///////////////////////////////////////////////////////////
        private void on_CallRealtor()
        {
            // The phone closes before the call dialogue is built and played.
            this.do_Close();
            var identity = Singleton<ScheduleManager_Realtor>.Instance.Get_RealtorIdentity();
            // Bookings are keyed by day number. For example, CurrentDay 5 gives tomorrow 6, and
            // the same value is captured by the callback below.
            var tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;

            // Four option/response pairs are built up front so the callback can compare them by
            // reference. Each response has an empty option array, so choosing any of them ends the
            // conversation. Only two are offered, depending on the branch below.
            Dialogue willVisit_response = new Dialogue(new("Localization_Events", "[REALTOR_CALL_VISIT_DIALOGUE]"), new DialogueOption[] { });
            DialogueOption willVisitOption = new DialogueOption(new("Localization_Events", "[REALTOR_CALL_VISIT_OPTION]"), willVisit_response);

            Dialogue willNotVisit_response = new Dialogue(new("Localization_Events", "[REALTOR_CALL_NOVISIT_DIALOGUE]"), new DialogueOption[] { });
            DialogueOption willNotVisitOption = new DialogueOption(new("Localization_Events", "[REALTOR_CALL_NOVISIT_OPTION]"), willNotVisit_response);

            Dialogue willCancel_response = new Dialogue(new("Localization_Events", "[REALTOR_CALL_CANCEL_DIALOGUE]"), new DialogueOption[] { });
            DialogueOption willCancelOption = new DialogueOption(new("Localization_Events", "[REALTOR_CALL_CANCEL_OPTION]"), willCancel_response);

            Dialogue willNotCancel_response = new Dialogue(new("Localization_Events", "[REALTOR_CALL_NOCANCEL_DIALOGUE]"), new DialogueOption[] { });
            DialogueOption willNotCancelOption = new DialogueOption(new("Localization_Events", "[REALTOR_CALL_NOCANCEL_OPTION]"), willNotCancel_response);

            Dialogue dialogue;
            // Branch order matters. A visit already happening today wins and gives a line with no
            // choices. Next comes a booked visit for tomorrow, which offers cancel or keep.
            // Otherwise the player is offered to book or decline.
            if (Singleton<ScheduleManager_Realtor>.Instance.Get_IsVisitingToday())
            {
                dialogue = new Dialogue(new("Localization_Events", "[CALL_UNAVAILABLE]"), new DialogueOption[] { });
            }
            else if (Singleton<ScheduleManager_Realtor>.Instance.Get_HasVisitScheduled(tomorrow))
            {
                dialogue = new Dialogue(new("Localization_Events", "[REALTOR_CALL_DIALOGUE_TOMORROW]"), new DialogueOption[] { });
                dialogue.playerResponses.Add(willCancelOption);
                dialogue.playerResponses.Add(willNotCancelOption);
            }
            else
            {
                dialogue = new Dialogue(new("Localization_Events", "[REALTOR_CALL_DIALOGUE]"), new DialogueOption[] { });
                dialogue.playerResponses.Add(willVisitOption);
                dialogue.playerResponses.Add(willNotVisitOption);
            }

            // The realtor acts directly in the option callback, and no end handler is passed
            // (null). Options that are not tested, the decline and keep-booking ones, change
            // nothing.
            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, dialogue, null, true, delegate (DialogueOption option)
            {
                // Equality here is reference identity with the locally built option objects, so
                // these must be the same instances that were added to playerResponses.
                if (option == willVisitOption)
                {
                    var schedule = new ScheduleData_Realtor(tomorrow);
                    Singleton<ScheduleManager_Realtor>.Instance.Do_ScheduleVisit(schedule);
                    Debug.Log("Scheduling visit");
                }
                else if (option == willCancelOption)
                {
                    Singleton<ScheduleManager_Realtor>.Instance.Do_CancelVisit(tomorrow);
                }
            });
        }

        /// <summary>
        /// The doctor call has three states: busy today, a booking of a specific care type for
        /// tomorrow, or none. A booked visit can be kept, edited (same type, reselect horses),
        /// switched to the other care type, or cancelled.
        /// </summary>
        private void on_CallDoctor()
        {
            this.do_Close();
            var identity = CharacterIdentity.Doctor;
            var tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;
            // The option callback writes this, and on_DialogueEnded reads it. If the callback
            // fires for each pick in a nested dialogue, the last pick wins. That is how
            // change_yesOption, which only appears inside the change dialogues, can reach the end
            // handler.
            DialogueOption selectedOption = null;

            // These options are used when nothing is booked tomorrow. Each response is a
            // single-line Dialogue built from one LocString.
            DialogueOption regular_dewormingOption = new(new("Localization_Events", "[DOCTOR_CALL_REGULAR_DEWORMING_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_REGULAR_DEWORMING_RESPONSE]")));
            DialogueOption regular_dentistOption = new(new("Localization_Events", "[DOCTOR_CALL_REGULAR_DENTIST_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_REGULAR_DENTIST_RESPONSE]")));
            DialogueOption regular_noneOption = new(new("Localization_Events", "[DOCTOR_CALL_REGULAR_NONE_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_REGULAR_NONE_RESPONSE]")));

            DialogueOption change_yesOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_CHANGE_YES_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_CHANGE_YES_RESPONSE]")));
            DialogueOption change_noOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_CHANGE_NO_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_CHANGE_NO_RESPONSE]")));
            // Both change dialogues share the same yes/no option instances. One check in
            // on_DialogueEnded therefore handles a switch in either direction.
            Dialogue change_dewormingResponse = new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_DEWORMING_RESPONSE]"), new DialogueOption[] { change_yesOption, change_noOption });
            Dialogue change_dentistResponse = new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_DENTIST_RESPONSE]"), new DialogueOption[] { change_yesOption, change_noOption });

            DialogueOption tomorrow_noneOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_NOCHANGE_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_NOCHANGE_RESPONSE]")));
            DialogueOption tomorrow_editOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_EDIT_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_EDIT_RESPONSE]")));
            DialogueOption tomorrow_dewormingOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_DEWORMING_OPTION]"), change_dewormingResponse);
            DialogueOption tomorrow_dentistOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_DENTIST_OPTION]"), change_dentistResponse);
            DialogueOption tomorrow_cancelOption = new(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_CANCEL_OPTION]"), new(new LocString("Localization_Events", "[DOCTOR_CALL_TOMORROW_CANCEL_RESPONSE]")));

            // The booked care type is read once, before branching. Any value other than Deworming
            // or Dentist falls through to the regular menu.
            var visitTomorrow = Singleton<ScheduleManager_Doctor>.Instance.Get_VisitType(tomorrow);

            Dialogue dialogue;
            // A doctor who is already visiting today cannot be booked. That case shows an
            // unavailable line with no options, so the end handler finds no matching option.
            if (Singleton<ScheduleManager_Doctor>.Instance.Get_IsVisitingToday())
            {
                dialogue = new Dialogue(new("Localization_Events", "[CALL_UNAVAILABLE]"), new DialogueOption[] { });
            }
            else
            {
                if (visitTomorrow == HorseCareType.Deworming)
                {
                    // With deworming booked, the switch option offered is the dentist one, and the
                    // reverse holds in the next branch. The player is never offered the type that
                    // is already booked.
                    dialogue = new Dialogue(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_DEWORMING_DIALOGUE]"), new DialogueOption[] { });
                    dialogue.playerResponses.Add(tomorrow_noneOption);
                    dialogue.playerResponses.Add(tomorrow_editOption);
                    dialogue.playerResponses.Add(tomorrow_dentistOption);
                    dialogue.playerResponses.Add(tomorrow_cancelOption);
                }
                else if (visitTomorrow == HorseCareType.Dentist)
                {
                    dialogue = new Dialogue(new("Localization_Events", "[DOCTOR_CALL_TOMORROW_DENTIST_DIALOGUE]"), new DialogueOption[] { });
                    dialogue.playerResponses.Add(tomorrow_noneOption);
                    dialogue.playerResponses.Add(tomorrow_editOption);
                    dialogue.playerResponses.Add(tomorrow_dewormingOption);
                    dialogue.playerResponses.Add(tomorrow_cancelOption);
                }
                else
                {
                    dialogue = new Dialogue(new("Localization_Events", "[DOCTOR_CALL_REGULAR_DIALOGUE]"), new DialogueOption[] { });
                    dialogue.playerResponses.Add(regular_dewormingOption);
                    dialogue.playerResponses.Add(regular_dentistOption);
                    dialogue.playerResponses.Add(regular_noneOption);
                }
            }
            
            // on_DialogueEnded is passed as the fourth argument. The option callback only records
            // the choice, and all schedule changes happen in the end handler.
            Singleton<AvatarSpeech>.Instance
            .Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, dialogue, on_DialogueEnded, true, option =>
            {
                selectedOption = option;
            });

            // This is async void because it awaits the horse selection window. Schedule changes
            // happen only after that window returns, and an option with no branch here does
            // nothing.
            async void on_DialogueEnded()
            {
                if (selectedOption == regular_dewormingOption)
                {
                    // An empty selection is treated as backing out, and nothing is booked.
                    var horses = await getHorses(HorseCareType.Deworming);
                    if (!horses.Get_IsEmptyCollection())
                    {
                        var data = new ScheduleData_Doctor(tomorrow, HorseCareType.Deworming, horses);
                        Singleton<ScheduleManager_Doctor>.Instance.Do_ScheduleVisit(data);
                    }
                }
                else if (selectedOption == regular_dentistOption)
                {
                    var horses = await getHorses(HorseCareType.Dentist);
                    if (!horses.Get_IsEmptyCollection())
                    {
                        var data = new ScheduleData_Doctor(tomorrow, HorseCareType.Dentist, horses);
                        Singleton<ScheduleManager_Doctor>.Instance.Do_ScheduleVisit(data);
                    }
                }
                else if (selectedOption == tomorrow_editOption)
                {
                    // Edit keeps tomorrow's care type and pre-selects the horses already planned,
                    // so the window opens with the current booking.
                    var plannedHorses = Singleton<ScheduleManager_Doctor>.Instance.Get_HorsesToVisit(tomorrow);
                    var horses = await getHorses(visitTomorrow, plannedHorses);
                    if (!horses.Get_IsEmptyCollection())
                    {
                        // The old booking is cancelled only after a non-empty selection. Backing
                        // out of the window leaves tomorrow's visit as it was; otherwise it is
                        // replaced by one with the new horses.
                        Singleton<ScheduleManager_Doctor>.Instance.Do_CancelVisit(tomorrow);
                        var data = new ScheduleData_Doctor(tomorrow, visitTomorrow, horses);
                        Singleton<ScheduleManager_Doctor>.Instance.Do_ScheduleVisit(data);
                    }
                }
                else if (selectedOption == tomorrow_cancelOption)
                {
                    // Cancelling needs no selection window and removes tomorrow's doctor booking
                    // directly.
                    Singleton<ScheduleManager_Doctor>.Instance.Do_CancelVisit(tomorrow);
                }
                else if (selectedOption == change_yesOption)
                {
                    // This toggles the captured care type. For example, Deworming booked becomes
                    // Dentist, and Dentist becomes Deworming. It is only reachable from the two
                    // change dialogues, which exist only when one of those types is booked.
                    visitTomorrow = visitTomorrow == HorseCareType.Deworming ? HorseCareType.Dentist : HorseCareType.Deworming;
                    var horses = await getHorses(visitTomorrow);
                    if (!horses.Get_IsEmptyCollection())
                    {
                        Singleton<ScheduleManager_Doctor>.Instance.Do_CancelVisit(tomorrow);
                        var data = new ScheduleData_Doctor(tomorrow, visitTomorrow, horses);
                        Singleton<ScheduleManager_Doctor>.Instance.Do_ScheduleVisit(data);
                    }
                }
            }

            // This opens a horse care selection window for the given type, optionally pre-filled,
            // and awaits the chosen IDs. The doctor then speaks a cancel or done line, depending
            // on whether the result is empty. Callers treat an empty result as no change.
            async Awaitable<IEnumerable<ID>> getHorses(HorseCareType careType, IEnumerable<ID> selectedHorses = null)
            {
                var selectedIDs = await Singleton<WindowManager>.Instance
                .Do_AddWindow<Window_HorseCareSelection>(false)
                .Do_SetWindow(careType, selectedHorses);

                // The spoken line is picked from the same emptiness test the callers use, so what
                // the doctor says matches whether anything gets booked.
                LocString confirmedString = selectedIDs.Get_IsEmptyCollection() ? new("Localization_Events", "[DOCTOR_CALL_SELECTION_CANCEL]") : new("Localization_Events", "[DOCTOR_CALL_SELECTION_DONE]");
                Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, new Dialogue(confirmedString, System.Array.Empty<DialogueOption>()), null, true, null);

                return selectedIDs;
            }
        }


        /// <summary>
        /// The hoofsmith flow matches the doctor's, but with one fixed care type. The player can
        /// book, keep, edit the horse list, or cancel.
        /// </summary>
        private void on_CallHoofSmith()
        {
            this.do_Close();
            var identity = CharacterIdentity.Hoofsmith;
            var tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;
            // The option callback records the choice here, and on_DialogueEnded reads it after the
            // conversation ends.
            DialogueOption selectedOption = null;

            DialogueOption willVisitOption = new(new("Localization_Events", "[HOOFSMITH_CALL_REGULAR_YES_OPTION]"), new(new LocString("Localization_Events", "[HOOFSMITH_CALL_REGULAR_YES_RESPONSE]")));
            DialogueOption willNotVisitOption = new(new("Localization_Events", "[HOOFSMITH_CALL_REGULAR_NO_OPTION]"), new(new LocString("Localization_Events", "[HOOFSMITH_CALL_REGULAR_NO_RESPONSE]")));
            DialogueOption noneOption = new(new("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_NOCHANGE_OPTION]"), new(new LocString("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_NOCHANGE_RESPONSE]")));
            DialogueOption editOption = new(new("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_EDIT_OPTION]"), new(new LocString("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_EDIT_RESPONSE]")));
            DialogueOption cancelOption = new(new("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_CANCEL_OPTION]"), new(new LocString("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_CANCEL_RESPONSE]")));

            Dialogue dialogue;
            // A visit today blocks the call. A booking tomorrow offers keep, edit or cancel, and
            // otherwise the player is offered a new visit.
            if (Singleton<ScheduleManager_Hoofsmith>.Instance.Get_IsVisitingToday())
            {
                dialogue = new Dialogue(new("Localization_Events", "[CALL_UNAVAILABLE]"), new DialogueOption[] { });
            }
            else if (Singleton<ScheduleManager_Hoofsmith>.Instance.Get_HasVisitScheduled(tomorrow))
            {
                dialogue = new Dialogue(new("Localization_Events", "[HOOFSMITH_CALL_TOMORROW_DIALOGUE]"), new DialogueOption[] { });
                dialogue.playerResponses.Add(noneOption);
                dialogue.playerResponses.Add(editOption);
                dialogue.playerResponses.Add(cancelOption);
            }
            else
            {
                dialogue = new Dialogue(new("Localization_Events", "[HOOFSMITH_CALL_REGULAR_DIALOGUE]"), new DialogueOption[] { });
                dialogue.playerResponses.Add(willVisitOption);
                dialogue.playerResponses.Add(willNotVisitOption);
            }
            
            // All schedule changes wait for the end handler, because they may require the
            // selection window.
            Singleton<AvatarSpeech>.Instance
                .Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, dialogue, on_DialogueEnded, true, option =>
                {
                    selectedOption = option;
                });

            async void on_DialogueEnded()
            {
                // Declining, or keeping tomorrow's visit, has no branch, so those choices leave
                // the schedule untouched.
                if (selectedOption == willVisitOption)
                {
                    var horses = await getHorses();
                    // Nothing is booked when the selection comes back empty.
                    if (!horses.Get_IsEmptyCollection())
                    {
                        var data = new ScheduleData_Hoofsmith(tomorrow, horses);
                        Singleton<ScheduleManager_Hoofsmith>.Instance.Do_ScheduleVisit(data);
                    }
                }
                else if (selectedOption == editOption)
                {
                    // The planned horses pre-fill the selection so the player edits rather than
                    // starts over.
                    var plannedHorses = Singleton<ScheduleManager_Hoofsmith>.Instance.Get_HorsesToVisit(tomorrow);
                    var horses = await getHorses(plannedHorses);
                    if (!horses.Get_IsEmptyCollection())
                    {
                        // This uses the same pattern as the doctor edit. The old booking is
                        // removed only once a non-empty replacement exists, and then the new one
                        // is scheduled.
                        Singleton<ScheduleManager_Hoofsmith>.Instance.Do_CancelVisit(tomorrow);
                        var data = new ScheduleData_Hoofsmith(tomorrow, horses);
                        Singleton<ScheduleManager_Hoofsmith>.Instance.Do_ScheduleVisit(data);
                    }
                }
                else if (selectedOption == cancelOption)
                {
                    Singleton<ScheduleManager_Hoofsmith>.Instance.Do_CancelVisit(tomorrow);
                }
            }

            // This has the same shape as the doctor's getHorses, with the care type fixed to
            // HoofSmith. It returns the chosen IDs after the hoofsmith speaks a confirmation or
            // cancel line.
            async Awaitable<IEnumerable<ID>> getHorses(IEnumerable<ID> selectedHorses = null)
            {
                var selectedIDs = await Singleton<WindowManager>.Instance
                .Do_AddWindow<Window_HorseCareSelection>(false)
                .Do_SetWindow(HorseCareType.HoofSmith, selectedHorses);

                LocString confirmedString = selectedIDs.Get_IsEmptyCollection() ? new("Localization_Events", "[HOOFSMITH_CALL_SELECTION_CANCEL]") : new("Localization_Events", "[HOOFSMITH_CALL_SELECTION_DONE]");
                Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, new Dialogue(confirmedString, System.Array.Empty<DialogueOption>()), null, true, null);

                return selectedIDs;
            }
        }

        /// <summary>
        /// Grandma offers chat, a tip, a bailout and a no-thanks option. Only the bailout changes
        /// any state, by booking a grandma visit for tomorrow.
        /// </summary>
        private void on_CallGrandma()
        {
            this.do_Close();
            var identity = CharacterIdentity.Grandma;
            DialogueOption selectedOption = null;

            Dialogue dialogue;
            var tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;
            // One random index picks both the tip and chat response keys. For example, 3 selects
            // GRANDMA_CALL_TIP_RESPONSE_3 and GRANDMA_CALL_CHAT_RESPONSE_3.
            var tipNumber = PredRandom.Range(0, 10);
            DialogueOption tipOption = new DialogueOption(new LocString("Localization_Grandma", "[GRANDMA_CALL_TIP_OPTION]"), new Dialogue(new LocString("Localization_Grandma", $"[GRANDMA_CALL_TIP_RESPONSE_{tipNumber}]"), System.Array.Empty<DialogueOption>()));
            // The closing line is appended to the response's text list, so it plays after the tip
            // line. The chat option gets the same treatment below.
            tipOption.characterResponse.text.Add(new LocString("Localization_Grandma", "[GRANDMA_CALL_END]"));
            DialogueOption chatOption = new DialogueOption(new LocString("Localization_Grandma", "[GRANDMA_CALL_CHAT_OPTION]"), new Dialogue(new LocString("Localization_Grandma", $"[GRANDMA_CALL_CHAT_RESPONSE_{tipNumber}]"), System.Array.Empty<DialogueOption>()));
            chatOption.characterResponse.text.Add(new LocString("Localization_Grandma", "[GRANDMA_CALL_END]"));

            // BailOut
            var canBeBailedOut = Singleton<FinanceManager>.Instance.Money < 0;
            // Money must be strictly below zero for a bailout. A balance of exactly 0 gets the
            // denied line. The outcome is fixed here, when the dialogue is built, not when the
            // option is chosen.
            var bailoutResultString = canBeBailedOut ? "[GRANDMA_CALL_BAILOUT_RESPONSE_GRANTED]" : "[GRANDMA_CALL_BAILOUT_RESPONSE_DENIED]";
            DialogueOption bailoutOption = new DialogueOption(new LocString("Localization_Grandma", "[GRANDMA_CALL_BAILOUT_OPTION]"), new Dialogue(new LocString("Localization_Grandma", bailoutResultString), System.Array.Empty<DialogueOption>()));

            DialogueOption nothingOption = new DialogueOption(new LocString("Localization_Grandma", "[GRANDMA_CALL_NOTHING_OPTION]"), new Dialogue(new LocString("Localization_Grandma", "[GRANDMA_CALL_NOTHING_RESPONSE]"), System.Array.Empty<DialogueOption>()));
            
            // A visit today shows the shared unavailable line with no options.
            if (Singleton<ScheduleManager_Grandma>.Instance.Get_IsVisitingToday())
            {
                dialogue = new Dialogue(new LocString("Localization_Events", "[CALL_UNAVAILABLE]"), System.Array.Empty<DialogueOption>());
            }
            else
            {
                dialogue = new Dialogue(new LocString("Localization_Grandma", "[GRANDMA_CALL_DIALOGUE]"), System.Array.Empty<DialogueOption>());
                dialogue.playerResponses.Add(chatOption);
                dialogue.playerResponses.Add(tipOption);
                // The bailout option is hidden when a grandma visit is already booked for
                // tomorrow, so this path cannot add a second booking for that day.
                if (!Singleton<ScheduleManager_Grandma>.Instance.Get_HasVisitScheduled(tomorrow))
                {
                    dialogue.playerResponses.Add(bailoutOption);
                }
                dialogue.playerResponses.Add(nothingOption);
            }

            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, dialogue, on_DialogueEnded,
                true, option =>
                {
                    selectedOption = option;
                });

            // This is synchronous, because no selection window is involved.
            void on_DialogueEnded()
            {
                if (selectedOption == bailoutOption)
                {
                    // A denied bailout has already been spoken by its response line, so nothing is
                    // scheduled.
                    if (!canBeBailedOut)
                        return;
                    // The visit is scheduled for the next day, computed here from CurrentDay
                    // rather than from the captured tomorrow.
                    var schedule = new ScheduleData_Grandma(Singleton<TimeManager>.Instance.CurrentDay + 1, GrandmaVisitReason.Bailout);
                    Singleton<ScheduleManager_Grandma>.Instance.Do_ScheduleVisit(schedule);

                }
            }
        }

        /// <summary>
        /// The manureman call books, edits or cancels a manure collection visit through a storage
        /// selection window. That window's result may instead ask for a visit today.
        /// </summary>
        private void on_CallManureman()
        {
            this.do_Close();
            var identity = CharacterIdentity.Manureman;
            var tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;
            // The option callback records the choice here, and on_DialogueEnded reads it after the
            // conversation ends.
            DialogueOption selectedOption = null;

            DialogueOption willVisitOption = new(new("Localization_Events", "[MANUREMAN_CALL_REGULAR_YES_OPTION]"), new(new LocString("Localization_Events", "[MANUREMAN_CALL_REGULAR_YES_RESPONSE]")));
            DialogueOption willNotVisitOption = new(new("Localization_Events", "[MANUREMAN_CALL_REGULAR_NO_OPTION]"), new(new LocString("Localization_Events", "[MANUREMAN_CALL_REGULAR_NO_RESPONSE]")));
            DialogueOption noneOption = new(new("Localization_Events", "[MANUREMAN_CALL_TOMORROW_NOCHANGE_OPTION]"), new(new LocString("Localization_Events", "[MANUREMAN_CALL_TOMORROW_NOCHANGE_RESPONSE]")));
            DialogueOption editOption = new(new("Localization_Events", "[MANUREMAN_CALL_TOMORROW_EDIT_OPTION]"), new(new LocString("Localization_Events", "[MANUREMAN_CALL_TOMORROW_EDIT_RESPONSE]")));
            DialogueOption cancelOption = new(new("Localization_Events", "[MANUREMAN_CALL_TOMORROW_CANCEL_OPTION]"), new(new LocString("Localization_Events", "[MANUREMAN_CALL_TOMORROW_CANCEL_RESPONSE]")));

            Dialogue dialogue;
            // A visit today blocks the call. A booking tomorrow offers keep, edit or cancel, and
            // otherwise the player is offered a new visit.
            if (Singleton<ScheduleManager_Manure>.Instance.Get_IsVisitingToday())
            {
                dialogue = new Dialogue(new("Localization_Events", "[CALL_UNAVAILABLE]"), new DialogueOption[] { });
            }
            else if (Singleton<ScheduleManager_Manure>.Instance.Get_HasVisitScheduled(tomorrow))
            {
                dialogue = new Dialogue(new("Localization_Events", "[MANUREMAN_CALL_TOMORROW_DIALOGUE]"), new DialogueOption[] { });
                dialogue.playerResponses.Add(noneOption);
                dialogue.playerResponses.Add(editOption);
                dialogue.playerResponses.Add(cancelOption);
            }
            else
            {
                dialogue = new Dialogue(new("Localization_Events", "[MANUREMAN_CALL_REGULAR_DIALOGUE]"), new DialogueOption[] { });
                dialogue.playerResponses.Add(willVisitOption);
                dialogue.playerResponses.Add(willNotVisitOption);
            }

            Singleton<AvatarSpeech>.Instance
                .Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, dialogue, on_DialogueEnded, true, option =>
                {
                    selectedOption = option;
                });

            async void on_DialogueEnded()
            {
                if (selectedOption == willVisitOption)
                {
                    // A null result means the player backed out of the selection window, and
                    // nothing changes.
                    var data = await getSpawners();
                    if (data == null)
                        return;
                    // IsSpeedVisit routes the data to Do_VisitToday instead of a booking for a
                    // later day.
                    if (data.IsSpeedVisit)
                    {
                        Singleton<ScheduleManager_Manure>.Instance.Do_VisitToday(data);
                    }
                    else
                    {
                        Singleton<ScheduleManager_Manure>.Instance.Do_ScheduleVisit(data);
                    }

                }
                else if (selectedOption == editOption)
                {
                    // The existing booking pre-fills the storage selection window.
                    var plannedVisit = Singleton<ScheduleManager_Manure>.Instance.Get_ScheduledVisit(tomorrow);
                    var data = await getSpawners(plannedVisit);
                    if (data == null)
                        return;
                    // Tomorrow's booking is cancelled before the new data is applied. When the
                    // edit turns into a speed visit, the player ends up with a visit today and
                    // nothing left tomorrow.
                    Singleton<ScheduleManager_Manure>.Instance.Do_CancelVisit(tomorrow);
                    if (data.IsSpeedVisit)
                    {
                        Singleton<ScheduleManager_Manure>.Instance.Do_VisitToday(data);
                    }
                    else
                    {
                        Singleton<ScheduleManager_Manure>.Instance.Do_ScheduleVisit(data);
                    }

                }
                else if (selectedOption == cancelOption)
                {
                    // Cancelling needs no selection window and removes tomorrow's manure booking
                    // directly.
                    Singleton<ScheduleManager_Manure>.Instance.Do_CancelVisit(tomorrow);
                }
            }

            // This opens the storage selection window, optionally pre-filled with the planned
            // visit, and awaits the resulting data or null. The manureman then speaks a line
            // matching the outcome before the data is returned.
            async Awaitable<ScheduleData_Manure> getSpawners(ScheduleData_Manure plannedData = null)
            {
                var data = await Singleton<WindowManager>.Instance
                .Do_AddWindow<Window_ManureStorageSelection>(false)
                .Do_SetWindow(plannedData);
                LocString confirmedString;
                // A null result has two possible lines. With no earlier plan it is the cancel
                // line. When a plan existed, it is the OLD line, since callers then leave that
                // booking untouched.
                if (data == null)
                    confirmedString = plannedData == null ? new("Localization_Events", "[MANUREMAN_CALL_SELECTION_CANCEL]") : new("Localization_Events", "[MANUREMAN_CALL_SELECTION_OLD]");
                else
                    confirmedString = data.IsSpeedVisit == true ? new("Localization_Events", "[MANUREMAN_CALL_SELECTION_TODAY]") : new("Localization_Events", "[MANUREMAN_CALL_SELECTION_TOMORROW]");
                // This confirmation plays with no choices and no handlers. The caller applies the
                // returned data after this function returns.
                Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this.phoneAvatar, identity.CharacterName, new Dialogue(confirmedString, System.Array.Empty<DialogueOption>()), null, true, null);
                return data;
            }
        }






        // PRIVATE FIELDS //////////////////////////////////////////////////////
        [Header("Phone")]
        [SerializeField] private Texture2D phoneAvatar;
        /// <summary>
        /// The five call buttons are assigned in the inspector and wired in Awake. The realtor
        /// button is also enabled or disabled on each show.
        /// </summary>
        [SerializeField] private MH_Interactable realtorButton;
        [SerializeField] private MH_Interactable doctorButton;
        [SerializeField] private MH_Interactable hoofSmithButton;
        [SerializeField] private MH_Interactable grandmaButton;
        [SerializeField] private MH_Interactable manuremanButton;
    }
}
