/*
 * Represents one in-game letter whose fields are savable values, each with its own key, stored
 * under the letter data key. A letter carries a delivery day, a sender, localized text parts and
 * an optional effect. Its status only advances from NONE to Delivered through Do_Deliver and then
 * to Read through Do_Read, and reading applies the effect once. The static factories build a plain
 * letter and attach an effect type with its integer arguments.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



namespace SELTAVEL
{

    public class Letter : ReadWriteSaveData
    {

        public const string dataKey = "letter";
        public override string Get_DataKey() => dataKey;


        public int DeliveredDay => deliveredDay.value;
        public GameDate DeliveredDate => new GameDate(deliveredDay.value);
        public string SenderName => senderName.value;
        public LetterStatus Status => status.EnumValue;

        private SavableInt deliveredDay = new SavableInt("day");
        private SavableString senderName = new SavableString("name", "");
        private SavableBool textSkipLoc = new SavableBool("text_skiploc", false);
        private SavableString textFile = new SavableString("text_file", "");
        private SavableString textKey = new SavableString("text_key", "");
        private SavableList_String textParameters = new SavableList_String("text_parameters");
        private SavableEnum<LetterStatus> status = new SavableEnum<LetterStatus>("status");

        private SavableEnum<LetterEffect> effectType = new SavableEnum<LetterEffect>("effect_type");
        /// <summary>
        /// Effect arguments are stored by position; for Reward_Money, index 0 is the amount and
        /// index 1 is the FinancialHistoryType as an int.
        /// </summary>
        private SavableList_Int effectValues = new SavableList_Int("effect_values");


        public Letter()
        {
        }

        public Letter(int deliveryDay, string senderName, LocString text)
        {
            this.deliveredDay.value = deliveryDay;
            this.senderName.value = senderName;
            this.textSkipLoc.BoolValue = text.skipLoc;
            this.textFile.value = text.localizationFileName;
            this.textKey.value = text.key;
            // When the text has no parameters, the stored list keeps its initial value.
            if (text.parameters != null) this.textParameters.value = text.parameters.ToList();
            this.status.EnumValue = LetterStatus.NONE;
        }

        public static Letter Reward_Money(int deliveryDay, string senderName, LocString text,
            int money, FinancialHistoryType type)
        {
            Letter letter = new Letter(deliveryDay, senderName, text);
            letter.effectType.EnumValue = LetterEffect.Reward_Money;
            letter.effectValues.value = new List<int>() { money, (int)type };
            return letter;
        }
        public static Letter Reward_TalentPoints(int deliveryDay, string senderName, LocString text,
            int points)
        {
            Letter letter = new Letter(deliveryDay, senderName, text);
            letter.effectType.EnumValue = LetterEffect.Reward_TalentPoints;
            letter.effectValues.value = new List<int>() { points };
            return letter;
        }

        public LocString Get_LocString()
        {
            // A skip-localization letter uses only its key and is rebuilt through LocString.SKIP,
            // ignoring the stored file and parameters.
            if (this.textSkipLoc.BoolValue)
                return LocString.SKIP(this.textKey.value);
            return new LocString(this.textFile.value, this.textKey.value, this.textParameters.value.ToArray());
        }

        public void Do_Deliver()
        {
            // The status guard makes repeated delivery a no-op and keeps a read letter from going
            // back to Delivered.
            if (this.status.EnumValue != LetterStatus.NONE) return;
            this.status.EnumValue = LetterStatus.Delivered;
        }
        public void Do_Read()
        {
            // Only a delivered letter can be read. Because the status changes before the effect
            // runs, a second Do_Read finds Read and never pays out again.
            if (this.status.EnumValue != LetterStatus.Delivered) return;
            this.status.EnumValue = LetterStatus.Read;
            if (this.effectType.EnumValue == LetterEffect.NONE) return;
            this.do_ApplyEffect();
        }
        private void do_ApplyEffect()
        {
            switch (this.effectType.EnumValue)
            {
                case LetterEffect.Reward_TalentPoints:
                    Debug.LogError($"TODO");
                    break;
                case LetterEffect.Reward_Money:
                    // Pays the stored amount through the finance manager singleton, recorded under
                    // the stored history type.
                    FinanceManager.Instance.Do_AddMoney(this.effectValues.Get_Value(0), this.effectValues.Get_ValueEnum<FinancialHistoryType>(1));
                    break;
                default:
                    Debug.LogError(this.effectType.EnumValue);
                    break;
            }
        }

    }

}
