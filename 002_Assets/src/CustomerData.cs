/*
 * Savable record of one customer: type, join day, difficulty, strike history, horse IDs and the
 * last complaint type. The ride price, pension rent and horse care checks each produce a complaint
 * type, message and strike count. Do_Complain records strikes by day and mails a letter.
 * Get_WantsToLeave sums recent strikes against a limit derived from difficulty, and Do_Leave or
 * Do_Remove mails a farewell letter and, for pension customers, destroys their horses. Higher
 * difficulty raises both the price the customer accepts and the number of strikes they tolerate.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class CustomerData : CharacterData
    {
        public const string dataKey = "customer";

        /// <summary>
        /// Each string is the key this value is saved under.
        /// </summary>
        protected SavableEnum<CustomerType> customerType = new SavableEnum<CustomerType>("type");
        protected SavableInt joinedDay = new SavableInt("joined_since");
        protected SavablePercentage customerDifficulty = new SavablePercentage("difficulty");
        /// <summary>
        /// Strike entries stored as (day, strikes) pairs, trimmed by day when checking whether the
        /// customer leaves.
        /// </summary>
        protected SavableList_IntHistory strikeHistory = new SavableList_IntHistory("strikes");
        /// <summary>
        /// Horse IDs stored as raw int values, one per horse this customer owns.
        /// </summary>
        protected SavableArray_Int horses = new SavableArray_Int("horses");
        /// <summary>
        /// The last complaint type raised, compared in Do_Complain to stop repeated letters.
        /// </summary>
        protected SavableEnum<ComplaintType> lastComplaint = new SavableEnum<ComplaintType>("lastcomplaint", ComplaintType.NONE);

        public CustomerType CustomerType => this.customerType.EnumValue;
        public int JoinedDay => joinedDay.value;
        public GameDate JoinedDate => new GameDate(joinedDay.value);
        public Percentage CustomerDifficulty => customerDifficulty.Percentage;
        public int HorseCount => horses.length;

        public CustomerData()
        {
            
        }
        /// <summary>
        /// Builds a new identity from the customer type: a new ID, a random gender, a name for that
        /// gender and a random variant. The horse array gets horseCount zero entries to be
        /// connected later.
        /// </summary>
        public CustomerData(CustomerType customerType, int horseCount)
        {
            CharacterType characterType = Enums.Get_CharacterType(customerType);

            this.id.IdValue = SingletonCreator<IDGenerator>.Instance.Get_NewID();
            this.characterGender.EnumValue = CharacterManager.Get_RandomGender(characterType);
            this.characterName.value = STATIC_DATA.Get_HumanName(this.characterGender.EnumValue);
            this.characterVariant.value = CharacterManager.Get_RandomCharacterVariant(characterType);

            this.customerType.EnumValue = customerType;
            this.joinedDay.value = Singleton<TimeManager>.Instance.CurrentDay;
            this.customerDifficulty.Percentage = Percentage.Get_TimeScaledDifficulty();
            this.strikeHistory.value = new List<Vector2Int>();
            this.horses.value = new int[horseCount];
        }
        public CustomerData(string characterName, Gender characterGender, int characterVariant, CustomerType customerType, Percentage customerDifficulty, int horseCount) 
            : base(SingletonCreator<IDGenerator>.Instance.Get_NewID(), characterName, characterGender, characterVariant)
        {
            this.customerType.EnumValue = customerType;
            this.joinedDay.value = Singleton<TimeManager>.Instance.CurrentDay;
            this.customerDifficulty.Percentage = customerDifficulty;
            this.strikeHistory.value = new List<Vector2Int>();
            this.horses.value = new int[horseCount];
        }
        public CustomerData(string characterName, Gender characterGender, string prefabKey, CustomerType customerType, Percentage customerDifficulty, int horseCount)
            : base(SingletonCreator<IDGenerator>.Instance.Get_NewID(), characterName, characterGender, prefabKey)
        {
            this.customerType.EnumValue = customerType;
            this.joinedDay.value = Singleton<TimeManager>.Instance.CurrentDay;
            this.customerDifficulty.Percentage = customerDifficulty;
            this.strikeHistory.value = new List<Vector2Int>();
            this.horses.value = new int[horseCount];
        }

        public override string Get_DataKey ()
        {
            return dataKey;
        }

        public bool Get_HasHorseID (ID id)
        {
            return this.horses.Get_ContainsIDValue(id);
        }
        public ID Get_HorseID (int index)
        {
            // An index past the end returns ID.Null.
            if (index >= horses.length) return ID.Null;
            return new ID(horses.value[index]);
        }
        public void Do_ConnectHorseID (int index, ID id)
        {
            this.horses.Do_SetIDValue(index, id);
        }

        public bool Do_CheckWillPayForRide (int fieldStage, int rideCosts, out ComplaintType complaintType, out LocString complaint, out int strikes)
        {
            // The highest price accepted without complaint is (45 + 15 per field stage), scaled
            // from 1 to 1.5 by difficulty. Example: stage 2 at difficulty 0.5 gives 75 * 1.25 =
            // 93.75.
            float charge = 45;
            charge += 15 * fieldStage;
            charge *= Mathf.Lerp(1f, 1.5f, customerDifficulty.PercentageValue);

            // With a charge of 93.75: a cost of 90 is paid with no complaint. A cost of 110 (88 at
            // 80%) is paid with a 1-strike complaint. A cost of 150 (75 at 50%) is refused with 2
            // strikes, and a cost of 200 is refused with 3.
            if (charge > rideCosts)
            {
                complaintType = ComplaintType.NONE;
                // There is no message in this case, so the caller's complaint stays null.
                complaint = null;
                strikes = 0;
                return true;
            }

            string costString = FinanceManager.Do_FormatMoney(rideCosts, true);
            if (charge > rideCosts * 0.8f)
            {
                complaintType = ComplaintType.BitExpensive;
                complaint = new LocString("Localization_Customers", "[CUSTOMER_EXPENSIVE_RIDER_0]", costString);
                strikes = 1;
                return true;
            }
            else if (charge > rideCosts * 0.5f)
            {
                complaintType = ComplaintType.VeryExpensive;
                complaint = new LocString("Localization_Customers", "[CUSTOMER_EXPENSIVE_RIDER_1]", costString);
                strikes = 2;
                return false;
            }
            else
            {
                complaintType = ComplaintType.Unaffordable;
                complaint = new LocString("Localization_Customers", "[CUSTOMER_EXPENSIVE_RIDER_2]", costString);
                strikes = 3;
                return false;
            }
        }

        public bool Do_CheckWillPayForPension ()
        {
            // Set when any single horse's rent is accepted, so the result is true if at least one
            // horse paid.
            bool willPay = false;
            CustomerComplaint customerComplaint = new CustomerComplaint();
            horses.Do_IterateIDs((ID horseID) =>
            {
                // Horses without an instance or a stable are skipped, and they neither pay nor
                // complain.
                if (!Singleton<HorseManager>.Instance.Get_Instance(horseID, out Instance_Horse instance_Horse))
                {
                    return;
                }

                if (!instance_Horse.Get_Stable(out Instance_Stable instance_Stable))
                {
                    return;
                }

                if (!do_PayBoxRent(instance_Stable.Get_DataEntry().stage, instance_Stable.BoxDailyRent))
                {
                    return;
                }

                instance_Horse.Do_PayDailyRent();
            });

            // Called even when nothing went wrong, which records NONE as the last complaint. The
            // strikes passed are those of the worst complaint, not a sum.
            Do_Complain(customerComplaint.complaintType, customerComplaint.complaint, customerComplaint.strikes, false);

            return willPay;

            bool do_PayBoxRent (int stableStage, int pensionRent)
            {
                // Uses the same rule as for rides, with a base of 25 plus 10 per stable stage.
                // Example: at stage 1 and difficulty 0, rents under 35 are paid without complaint.
                float charge = 25;
                charge += 10 * stableStage;
                charge *= Mathf.Lerp(1f, 1.5f, customerDifficulty.PercentageValue);

                if (charge > pensionRent)
                {
                    willPay = true;
                    return true;
                }

                string rentString = FinanceManager.Do_FormatMoney(pensionRent, true);
                if (charge > pensionRent * 0.8f)
                {
                    customerComplaint.Do_CheckReplace(ComplaintType.BitExpensive, new LocString("Localization_Customers", "[CUSTOMER_EXPENSIVE_PENSION_0]", rentString), 1);
                    willPay = true;
                    return true;
                }
                else if (charge > pensionRent * 0.5f)
                {
                    customerComplaint.Do_CheckReplace(ComplaintType.VeryExpensive, new LocString("Localization_Customers", "[CUSTOMER_EXPENSIVE_PENSION_1]", rentString), 2);
                    return false;
                }
                else
                {
                    customerComplaint.Do_CheckReplace(ComplaintType.Unaffordable, new LocString("Localization_Customers", "[CUSTOMER_EXPENSIVE_PENSION_2]", rentString), 3);
                    return false;
                }
            }
        }
        public bool Do_CheckHorseCare ()
        {
            CustomerComplaint customerComplaint = new CustomerComplaint();
            horses.Do_IterateIDs((ID horseID) =>
            {
                if (!Singleton<HorseManager>.Instance.Get_StabledHorseData(horseID, out HorseData_Stabled horseData_Stabled))
                {
                    return;
                }

                if (horseData_Stabled.Get_HasBeenCaredFor())
                {
                    return;
                }

                // Random.Range with ints picks message 0, 1 or 2.
                int randomIndex = UnityEngine.Random.Range(0, 3);
                LocString complaint = new LocString("Localization_Customers", $"[CUSTOMER_NOSERVICE_PENSION_{randomIndex}]");

                Percentage happiness = horseData_Stabled.Get_Happiness();
                // Unhappier horses cost more strikes: above 0.8 gives 1, above 0.6 gives 2, above
                // 0.4 gives 3, and anything lower gives 4.
                int strikes = happiness.PercentageValue > 0.8f ? 1 :
                    happiness.PercentageValue > 0.6f ? 2 :
                    happiness.PercentageValue > 0.4f ? 3 :
                    4;

                // Strikes add up over every neglected horse; for example, happiness values of 0.9
                // and 0.5 give 1 + 3 = 4. An equal type is not worse, so once HorseNotCaredFor is
                // held, later horses don't change the message.
                customerComplaint.Do_CheckReplace(ComplaintType.HorseNotCaredFor, complaint, strikes, true);
            });

            Do_Complain(customerComplaint.complaintType, customerComplaint.complaint, customerComplaint.strikes, false);

            // Returns true only when no horse added strikes.
            return customerComplaint.strikes == 0;
        }

        public void Do_Complain (ComplaintType complaintType, LocString complaint, int strikes, bool sameDayLetter)
        {
            // Read before lastComplaint is overwritten, so it tells whether the previous call
            // raised this same type. Every call, including one with NONE, updates it.
            bool hasComplainedBefore = lastComplaint.EnumValue == complaintType;
            lastComplaint.EnumValue = complaintType;

            if (complaintType == ComplaintType.NONE) return;

            int currentDay = Singleton<TimeManager>.Instance.CurrentDay;
            if (strikes != 0)
            {
                // Strikes are logged even when the letter is suppressed below.
                strikeHistory.Do_AddValue(currentDay, strikes);
            }

            // A repeated complaint type sends no new letter, except neglect, which is mailed every
            // time.
            if (hasComplainedBefore && complaintType != ComplaintType.HorseNotCaredFor) return;
            if (complaint.Get_IsNull()) return;

            // The letter is delivered the next day unless sameDayLetter is set.
            Letter letter = new Letter(sameDayLetter ? currentDay : currentDay + 1,
                this.CharacterName,
                complaint);

            Singleton<ScheduleManager_Mail>.Instance.Do_SendLetterToDeliver(letter);
        }

        void get_StrikeInfo (out int strikesAllowed, out int strikesFadeTime)
        {
            // Difficulty 0 allows 3 strikes and difficulty 1 allows 10. At 0.5 the value 6.5
            // rounds to the even 6. strikesFadeTime is in days and is used as the history cutoff.
            strikesAllowed = Mathf.RoundToInt(Mathf.Lerp(3f, 10f, customerDifficulty.PercentageValue));
            strikesFadeTime = 14;
        }
        public bool Get_WantsToLeave ()
        {
            int currentDay = Singleton<TimeManager>.Instance.CurrentDay;
            get_StrikeInfo(out int strikesAllowed, out int strikesFadeTime);

            // The history is trimmed with a cutoff 14 days before today before the strikes are
            // summed.
            strikeHistory.Do_TrimHistory(currentDay - strikesFadeTime);

            // The customer leaves only when the strike total exceeds the limit and pension
            // customers are unlocked.
            if (strikeHistory.Get_TotalValue() <= strikesAllowed) return false;
            if (!Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Customers_Pension)) return false;

            return true;
        }

        public void Do_Leave ()
        {
            // The letter key picks PENSION text for pension customers and RIDER text for every
            // other type.
            string type = this.CustomerType == CustomerType.Pension ? "PENSION" : "RIDER";

            int randomIndex = PredRandom.Range(0, 3);
            LocString complaint = new LocString("Localization_Customers", $"[CUSTOMER_LEAVE_{type}_{randomIndex}]");

            Letter letter = new Letter(Singleton<TimeManager>.Instance.CurrentDay,
                this.CharacterName,
                complaint);

            Singleton<ScheduleManager_Mail>.Instance.Do_SendLetterToDeliver(letter);
            if (this.CustomerType == CustomerType.Pension)
            {
                do_KillHorses();
            }
        }
        public void Do_Remove ()
        {
            LocString complaint = new LocString("Localization_Customers", $"[CUSTOMER_REMOVE]");

            // Unlike Do_Leave, this letter arrives the next day and uses a single message.
            Letter letter = new Letter(Singleton<TimeManager>.Instance.CurrentDay + 1,
                this.CharacterName,
                complaint);

            Singleton<ScheduleManager_Mail>.Instance.Do_SendLetterToDeliver(letter);
            if (this.CustomerType == CustomerType.Pension)
            {
                do_KillHorses();
            }
        }

        void do_KillHorses ()
        {
            this.horses.Do_IterateIDs((ID id) =>
            {
                Singleton<HorseManager>.Instance.Do_DestroyHorseCompletely(id);
            });
        }
    }
}
