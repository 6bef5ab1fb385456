/*
 * Runs mail delivery from its own list of letters instead of the base schedule data, so the base
 * visit lookup, cancelling and direct visits are replaced with stubs that return nothing or log
 * errors. Sending a letter that is already due, or starting a day with due undelivered letters,
 * plans one postman visit that waits until a random morning time and then spawns or reuses the
 * postman. Letters change status through Do_DeliverMail and are removed once read by
 * Do_CleanUpMail; the whole list is saved and loaded alongside the base data. The isWaitingToSpawn
 * flag keeps overlapping plans from starting a second wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Mail : ScheduleManager<ScheduleManager_Mail, ScheduleData_Mail>, IStartOfDay, IEndOfDay
    {
        private List<Letter> allMail = new List<Letter>();
        private bool isWaitingToSpawn;
        private CharacterInstance_Postman postman;

        #region Overrides
        public override void Do_ReadData(SaveFile saveFile)
        {
            base.Do_ReadData(saveFile);
            // Replaces the in-memory list with the letters stored under the "letter" key.
            allMail = ReadWriteUtility.Do_ReadData<Letter>("letter", saveFile).ToList();
        }

        public override void Do_WriteData(SaveFile saveFile)
        {
            base.Do_WriteData(saveFile);
            ReadWriteUtility.Do_WriteData<Letter>(allMail, saveFile);
        }

        public override string Get_DataKey()
        {
            return "service_mail";
        }
        #endregion

        #region Public Methods
        public IEnumerable<Letter> Get_DeliveredMail()
        {
            List<Letter> mails = new List<Letter>();
            foreach (Letter letter in allMail)
            {
                // Read letters stay listed with delivered ones until Do_CleanUpMail removes them.
                if (letter.Status == LetterStatus.Delivered || letter.Status == LetterStatus.Read)
                    mails.Add(letter);
            }
            return mails;
        }

        public bool Get_HasUnreadMail()
        {
            foreach (Letter letter in allMail)
            {
                if (letter.Status == LetterStatus.Delivered)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A day counts as scheduled when any letter has that delivery day, whatever its status.
        /// </summary>
        public override bool Get_HasVisitScheduled(int day)
        {
            foreach (Letter letter in allMail)
            {
                if (letter.DeliveredDay == day)
                    return true;
            }
            return false;
        }

        public override ScheduleData_Mail Get_ScheduledVisit(int day)
        {
            return null;
        }

        public void Do_SendLetterToDeliver(Letter letter)
        {
            allMail.Add(letter);

            // Letters dated for a later day wait for that day's On_StartOfDay to plan the visit.
            if (letter.DeliveredDay > TimeManager.Instance.CurrentDay)
                return;

            do_PlanVisit();
        }

        public override bool Do_CancelVisit(int day)
        {
            Debug.LogError("Cannot cancel mail delivery");
            return false;
        }

        public override bool Do_VisitToday(ScheduleData_Mail visit)
        {
            Debug.LogError("Use different method for delivering mail");
            return false;
        }

        public void Do_DeliverMail()
        {
            int day = TimeManager.Instance.CurrentDay;

            foreach (Letter letter in allMail)
            {
                if (letter.DeliveredDay <= day && letter.Status == LetterStatus.NotDelivered)
                    letter.Do_Deliver();
            }
        }

        public void Do_DeleteLetter(Letter letter)
        {
            allMail.Remove(letter);
        }

        public void Do_CleanUpMail()
        {
            int day = TimeManager.Instance.CurrentDay;

            // Stepping i back after RemoveAt keeps the element that shifted into slot i from being
            // skipped. For example, with [Read, Read, Delivered] both read letters are removed and
            // the delivered one is kept.
            for (int i = 0; i < allMail.Count; i++)
            {
                if (allMail[i].Status == LetterStatus.Read)
                {
                    allMail.RemoveAt(i);
                    i--;
                    continue;
                }
            }
        }

        public override void On_StartOfDay(int day)
        {
            isVisitingToday = false;
            isWaitingToSpawn = false;

            foreach (Letter letter in allMail)
            {
                // One due undelivered letter is enough to plan the day's single visit, so the loop
                // stops at the first match.
                if (letter.Status == LetterStatus.NotDelivered && letter.DeliveredDay <= day)
                {
                    do_PlanVisit();
                    return;
                }
            }
        }

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);
            isVisitingToday = false;
            isWaitingToSpawn = false;
            postman = null;
        }
        #endregion

        #region Protected Methods
        protected override GameTime get_PreferredVisitTime()
        {
            return GameTime.Random(9, 10);
        }

        protected override GameTime get_LatestVisitTime()
        {
            return new GameTime(12, 00);
        }

        protected override void do_Visit(ScheduleData_Mail serviceData)
        {
            Debug.LogError("Use different method for delivering mail");
        }
        #endregion

        #region Private Methods
        private async void do_PlanVisit()
        {
            // A plan already waiting to spawn covers any letters added meanwhile, so a second call
            // does nothing.
            if (isWaitingToSpawn)
                return;

            GameTime latestVisitTime = get_LatestVisitTime();
            // No visit is planned at or after noon; letters left undelivered are picked up at the
            // next day's start.
            if (TimeManager.Instance.CurrentTime.Get_IsAfterOrSame(latestVisitTime))
                return;

            isVisitingToday = true;
            isWaitingToSpawn = true;

            GameTime time = get_PreferredVisitTime();
            Debug.Log(Get_DataKey() + ": visit at: " + time.Get_StringClockStyle());

            await TimeManager.Instance.Do_WaitUntill(time);

            Debug.Log(Get_DataKey() + ": spawning..");
            isWaitingToSpawn = false;
            do_Visit();
        }

        private void do_Visit()
        {
            // An active postman who is not leaving is reused rather than spawning a second one.
            if (postman != null && !postman.Get_IsLeaving())
                return;

            postman = CharacterManager.Instance.Get_Character<CharacterInstance_Postman>(CharacterIdentity.Postman, (postman) => 
            {
                postman.Do_StartBehaviour();
            });
        }
        #endregion
    }
}
