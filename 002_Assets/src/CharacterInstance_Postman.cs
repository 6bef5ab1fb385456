/*
 * Drives a postman who walks to a mailbox, delivers mail and leaves, with the current Phase
 * controlling both dialogue and input. After spawning, do_WalkToBuilding tries every mailbox.
 * Success delivers, turns the postman to the building, waits 2.0 and leaves. Failure switches to
 * CantFindMailbox: a red marker, and a timed action two game hours later that makes him leave with
 * a warning notification. Talking to him in that phase delivers and sends him away instead.
 */
using System.Collections;
using System.Linq;
using MiriNor;
using UnityEngine;
namespace SELTAVEL
{
    public class CharacterInstance_Postman : CharacterInstance_Human
    {
        /// <summary>
        /// Saved-flag key marking that the first-meeting line has been shown.
        /// </summary>
        private const string hetMetPostmanFlag = "hasmetpostman";

        private enum Phase { NONE, Spawning, WalkingToMailbox, Delivering, WalkingToExit, Despawning, CantFindMailbox }

        private Phase currentPhase = Phase.NONE;
        /// <summary>
        /// Handle for the delayed departure in the CantFindMailbox case, so a press can cancel it.
        /// </summary>
        private TimedActionToken timedAction;

        #region Public API
        public bool Get_IsLeaving()
        {
            // CantFindMailbox counts as leaving, even though the postman still stands waiting for
            // the timed departure.
            return currentPhase == Phase.WalkingToExit || currentPhase == Phase.Despawning || currentPhase == Phase.CantFindMailbox;
        }
        public override void Do_StartBehaviour()
        {
            currentPhase = Phase.Spawning;
            Do_Spawn(false, do_WalkToMailbox);
        }
        
        public override void Do_OpenCasualDialogue()
        {
            Dialogue dialogue = get_Dialogue();
            // The completion callback does something only in CantFindMailbox: finishing this talk
            // delivers the mail and leaves, replacing the timed departure.
            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, () =>
            {
                if (currentPhase != Phase.CantFindMailbox) return;
            
                do_Deliver();
                do_Leave();
            });
        }
        #endregion
        
        #region Dialogue
        private Dialogue get_Dialogue()
        { 
            // The error line comes before the first-meeting check, so the met flag is not set
            // while the mailbox is missing.
            if (currentPhase == Phase.CantFindMailbox)
            {
                return new Dialogue(new LocString("Localization_Events", "[MAIL_ERROR]"));
            }
            
            if (!Singleton<LogicManager>.Instance.Get_SavedFlag(hetMetPostmanFlag))
            {
                Dialogue metDialogue = new Dialogue(new LocString("Localization_Events", "[MAIL_MEET]", CharacterIdentity.CharacterName));
                // The flag is saved as soon as the line is built, so the meeting dialogue is shown
                // only once, even across saves.
                Singleton<LogicManager>.Instance.Do_SaveFlag(hetMetPostmanFlag, true);
                return metDialogue;
            }
            
            switch (currentPhase)
            {
                case Phase.WalkingToMailbox or Phase.Delivering:
                    return new Dialogue(new LocString("Localization_Events", "[MAIL_TODELIVER]"));
                case Phase.WalkingToExit:
                    return new Dialogue(new LocString("Localization_Events", "[MAIL_DELIVERED]"));
                // Reached for NONE, Spawning and Despawning, which have no line of their own; it
                // logs the phase and returns a generic error line.
                default:
                    Debug.LogError(currentPhase);
                    return new Dialogue(new LocString("Localization", "[ERROR]"));
            }
        }
        #endregion
        
        #region Movement
        private void do_WalkToMailbox()
        { 
            currentPhase = Phase.WalkingToMailbox;
            // Every Instance_Mailbox is passed as a possible target; if none can be reached,
            // on_CantFindMailbox runs.
            do_WalkToBuilding(do_DeliverMail, on_CantFindMailbox, Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Mailbox>().ToArray());
        }

        private void do_DeliverMail(Instance_Building building)
        {
            do_Deliver();
            currentPhase = Phase.Delivering;
            CharacterModel.Do_Turn(building.Movement.Get_MiddlePoint().position);
            IEnumerator routine = Singleton<TimeManager>.Instance.Routine_InvokeAction(2.0f, do_WalkToExit);
            // Played as the Behaviour routine on the model, so after 2.0 the postman goes on to
            // do_WalkToExit.
            CharacterModel.Do_PlayRoutine(SELTAVEL.CharacterModel.RoutineType.Behaviour, routine);
        }
        
        private void do_WalkToExit()
        { 
            do_Deliver();
            do_Leave();
        }
        
        private void on_CantFindMailbox()
        {
            currentPhase = Phase.CantFindMailbox;
            CharacterModel.Do_SetExclemationState(ExclemationState.Red);
            // The departure time is the current hour plus 2 at the same minute step, e.g. 14 with
            // step 3 gives 16 with step 3.
            GameTime error = new GameTime(Singleton<TimeManager>.Instance.CurrentTime.Hour + 2, Singleton<TimeManager>.Instance.CurrentTime.MinuteStep);
            timedAction = Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(error, () =>
            {
                CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                // Takes the same exit path as do_Leave, and also posts a warning notification for
                // the current day.
                currentPhase = Phase.WalkingToExit;
                Do_Despawn(null, () =>
                {
                    currentPhase = Phase.Despawning;
                });
                Singleton<NotificationManager>.Instance.Do_AddNotification(new Notification(Singleton<TimeManager>.Instance.CurrentDay, NotificationType.Warning, 
                        new LocString("Localization_Events", "[MAIL_ERROR_NOTIFICATION]")));
            });
        }

        private void do_Leave()
        { 
            // Clears any red marker left from CantFindMailbox before walking out.
            CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
            currentPhase = Phase.WalkingToExit;
            Do_Despawn(null, () =>
            {
                currentPhase = Phase.Despawning;
            });
        }
        #endregion
    
        #region Logic
        private void do_Deliver()
        { 
            // Records the delivery with the mail schedule, then has BuildingManager recheck unread
            // mail so mailbox state follows the delivery.
            Singleton<ScheduleManager_Mail>.Instance.Do_DeliverMail();
            Singleton<BuildingManager>.Instance.Do_CheckUnreadMail();
        }
        #endregion

        #region Input
        public override void On_Pressed()
        { 
            if (currentPhase == Phase.CantFindMailbox)
            {
                // Pressing the postman while he waits cancels the timed departure, so he stays
                // until the conversation resolves it.
                timedAction.Do_Cancel();
            }
            base.On_Pressed();
        }
        #endregion
    }
}
