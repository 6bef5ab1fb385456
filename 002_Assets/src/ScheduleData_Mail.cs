/*
 * Mail delivery record: letters grouped by the day they are delivered. Same-day records merge by
 * appending letters.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Mail : ScheduleData<ScheduleData_Mail>
    {
        private List<Letter> leters = new List<Letter>();
        private SavableList_Letter letters = new SavableList_Letter("letters");

        //--------------------------------------------------

        public ScheduleData_Mail()
        { }

        /// <summary>
        /// The letter's DeliveredDay decides which day this record belongs to.
        /// </summary>
        public ScheduleData_Mail(Letter letter)
        {
            this.day.value = letter.DeliveredDay;
            this.letters.Do_AddValue(letter);
        }

        public override string Get_DataKey()
        {
            return "scheduledata_mail";
        }

        public IEnumerable<Letter> Get_Letters()
        {
            return this.letters.lettersValue;
        }

        public override void Do_Combine(ScheduleData_Mail other)
        {
            // Appends the other record's letters to this one's savable list.
            var lettersValue = other.letters.lettersValue;
            this.letters.Do_AddValue(lettersValue);
        }
    }
}
