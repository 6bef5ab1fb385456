/*
 * Maps financial entry types to VAT rates and splits an amount into its VAT part and the amount
 * without VAT.
 */
using UnityEngine;

namespace SELTAVEL
{
    public static class VAT
    {
        /// <summary>
        /// Returns a Percentage built from fixed points for each rate type; any other type,
        /// including NONE, gives a zero rate.
        /// </summary>
        public static Percentage Get_VAT(VatType type)
        {
            int bitmap = 0;

            switch (type)
            {
                case VatType.Nine: bitmap = 90; break;
                case VatType.TwentyOne: bitmap = 210; break;
                case VatType.TwentyOneTwoThirds: bitmap = 136; break;
                default: break;
            }
            return new Percentage(bitmap);
        }

        /// <summary>
        /// When the amount already includes VAT, the base is amount / (1 + rate), rounded down.
        /// Otherwise the amount is the base. The VAT on the base is rounded up, so rounding favours
        /// a larger VAT share.
        /// </summary>
        public static int Get_VAT(int amount, VatType type, bool includedInAmount, out int excludedAmount)
        {
            var vat = Get_VAT(type);
            excludedAmount = includedInAmount
                 ? Mathf.FloorToInt(amount / (1f + vat.PercentageValue))
                 : amount;
            return Mathf.CeilToInt(excludedAmount * vat.PercentageValue);
        }

        /// <summary>
        /// Loans, certificates, grandma payments, rewards, cheats, NONE and VAT expenses carry no
        /// VAT. Pension income uses TwentyOneTwoThirds, rider income uses Nine, and every other
        /// type defaults to TwentyOne.
        /// </summary>
        public static VatType Get_Type(FinancialHistoryType type)
        {
            if (type == FinancialHistoryType.Exp_VAT
                || type == FinancialHistoryType.NONE
                || type == FinancialHistoryType.CHEAT
                || type == FinancialHistoryType.Inc_Loan
                || type == FinancialHistoryType.Inc_Certificate
                || type == FinancialHistoryType.Inc_Grandma
                || type == FinancialHistoryType.Inc_Reward)
                return VatType.NONE;
            if (type == FinancialHistoryType.Inc_Rec_Pension) return VatType.TwentyOneTwoThirds;
            if (type == FinancialHistoryType.Inc_Rec_Riders) return VatType.Nine;
            return VatType.TwentyOne;
        }
    }

}
