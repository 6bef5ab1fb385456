/*
 * Handles the realtor service, which becomes available with the first-ring land unlock and spawns
 * a salesman character unless one is already present and not leaving. On arrival the realtor
 * talks, opens the sub-grid selector and says goodbye once selection ends, then counts the visit
 * and despawns. The reference is dropped at day end.
 */
using System;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Realtor : ScheduleManager<ScheduleManager_Realtor, ScheduleData_Realtor>
    {
        public int RealtorVisits { get { return realtorVisits.value; } }

        private SavableInt realtorVisits = new SavableInt("realtor_visits");
        private CharacterInstance_Human realtor;

        public override string Get_DataKey()
        {
            return "service_realtor";
        }

        //----|   Public Methods   |--------------------------------------------------------

        public CharacterIdentity Get_RealtorIdentity()
        {
            return CharacterIdentity.Salesman;
        }

        public bool Get_IsUnlocked()
        {
            return get_HasBeenUnlocked();
        }

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);
            realtor = null;
        }

        //----|   Protected Methods   |--------------------------------------------------------

        protected override GameTime get_PreferredVisitTime()
        {
            return GameTime.Random(10, 12);
        }

        protected override GameTime get_LatestVisitTime()
        {
            return new GameTime(18, 00);
        }

        /// <summary>
        /// Availability depends only on the BuyLand_FirstRing unlock.
        /// </summary>
        protected override bool get_HasBeenUnlocked()
        {
            return UnlockManager.Instance.Get_HasUnlock(UnlockType.BuyLand_FirstRing);
        }

        protected override void do_Visit(ScheduleData_Realtor serviceData)
        {
            // A realtor still present and not leaving already covers this visit, so no second one
            // is spawned.
            if (realtor != null && !realtor.IsLeaving)
                return;

            // Each step starts in the completion callback of the one before, so the visit count
            // rises only after the goodbye dialogue finishes.
            realtor = CharacterManager.Instance.Get_Character<CharacterInstance_Human>(Get_RealtorIdentity(), (character) =>
            {
                LocString dialogue_popup = new LocString("Localization_Events", "[REALTOR_DIALOGUE_0]");
                realtor.Do_DialogueRoutine(new Dialogue(dialogue_popup), ExclemationState.Yellow, () =>
                {
                    MiriNor.Singleton<SubGridSelector>.Instance.Do_StartSelector(() =>
                    {
                        LocString dialogue_goodbye = new LocString("Localization_Events", "[REALTOR_DIALOGUE_1]");
                        // The yellow exclamation set for the first dialogue is cleared before the
                        // goodbye.
                        realtor.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                        MiriNor.Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(realtor, new Dialogue(dialogue_goodbye), () =>
                        {
                            realtorVisits.value++;
                            realtor.Do_Despawn();
                        }, false, null);
                    });
                }, null, null, null, false);
            });
        }
    }
}
