/*
 * One income statement line showing a title and a formatted money value. Computer_IncomeStatement
 * matches this row's inspector-set type against its per-type sums.
 */
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Computer_IncomeStatement_Listing : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI titleText;
        [SerializeField]
        TextMeshProUGUI valueText;
        [SerializeField]
        FinancialHistoryType type;

        public FinancialHistoryType Type => type;

        public void Do_SetText(string title, int value)
        {
            Do_SetTitle(title);
            Do_SetValue(value);
        }

        public void Do_SetTitle(string title)
        {
            titleText.text = title;
        }

        /// <summary>
        /// The value is passed through FinanceManager's money formatting, so every statement row
        /// shows amounts in one format.
        /// </summary>
        public void Do_SetValue(int value)
        {
            valueText.text = FinanceManager.Do_FormatMoney(value);
        }
    }
}
