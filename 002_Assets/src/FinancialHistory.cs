/*
 * Holds one money record as three serialized ints (day number, amount and type) so Unity can save
 * it. The constructors fill the same fields from a packed Vector3Int, from raw values or from a
 * GameDate, and the category checks read the enum member's name.
 */
using UnityEngine;
using static SELTAVEL.FinancialHistoryType;

namespace SELTAVEL
{

    [System.Serializable]
    public class FinancialHistory
    {

        public GameDate Date => new GameDate(day);
        public int Day => day;
        public int Amount => amount;
        public FinancialHistoryType Type => (FinancialHistoryType)type;


        [SerializeField] private int day;
        [SerializeField] private int amount;
        [SerializeField] private int type;


        /// <summary>
        /// Packs day in x, amount in y and the type's integer value in z.
        /// </summary>
        public FinancialHistory(Vector3Int data)
        {
            day = data.x;
            amount = data.y;
            type = data.z;
        }

        public FinancialHistory(int day, int amount, FinancialHistoryType type)
        {
            this.day = day;
            this.amount = amount;
            this.type = (int)type;
        }

        public FinancialHistory(GameDate date, int amount, FinancialHistoryType type)
        {
            this.day = date.Get_TotalDays();
            this.amount = amount;
            this.type = (int)type;
        }


        /// <summary>
        /// Depends on enum member names: an Exp_ prefix counts as expense, Inc_ as income, and
        /// _Rec_ anywhere as recurring, so renaming a member changes these results.
        /// </summary>
        public bool Get_IsExpense() => Type.ToString().StartsWith("Exp_");
        public bool Get_IsIncome() => Type.ToString().StartsWith("Inc_");
        public bool Get_IsRecurring() => Type.ToString().Contains("_Rec_");

    }

}
