/*
 * Shows an income statement for one seven-day span. Do_SetStatement picks the range, has the
 * static Get_IncomeStatement total the financial history over it, and writes per-type amounts,
 * income and expense totals, and their differences into rows set in the inspector. Before seven
 * days have passed, it shows a placeholder instead.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Computer_IncomeStatement : MonoBehaviour
    {
        [SerializeField]
        GameObject noStatementObject;
        [SerializeField]
        GameObject statementObject;
        [SerializeField]
        TextMeshProUGUI dateText;

        [SerializeField]
        SimpleLayout mainLayout;

        [SerializeField]
        Computer_IncomeStatement_Listing[] typeStatements;

        [SerializeField]
        SimpleLayout incomeLayout;
        [SerializeField]
        Computer_IncomeStatement_Listing incomeRecuringTotal;
        [SerializeField]
        Computer_IncomeStatement_Listing incomeTotal;

        [SerializeField]
        SimpleLayout expenseLayout;        
        [SerializeField]
        Computer_IncomeStatement_Listing expenseRecuringTotal;
        [SerializeField]
        Computer_IncomeStatement_Listing expenseTotal;

        [SerializeField]
        Computer_IncomeStatement_Listing resultRecuring;
        [SerializeField]
        Computer_IncomeStatement_Listing resultTotal;

        public void Do_SetStatement(GameDate currentDate)
        {
            Analytics.Do_LogOpenedIncomeStatement();

            // With fewer than seven total days there is no full span yet, so the placeholder is
            // shown and nothing else is written.
            if (currentDate.Get_TotalDays() < 7)
            {
                noStatementObject.SetActive(true);
                statementObject.SetActive(false);
                return;
            }
            // The end steps back day-of-week plus one days from today. The start is six days
            // before the end, so the range covers seven days counting both ends. For example, an
            // end on total day 20 gives a start on day 14.
            GameDate endDate = currentDate - (currentDate.Get_DayOfWeek() + 1);
            GameDate startDate = (endDate - 7) + 1;

            dateText.text = $"Van {startDate.Get_String()} t/m {endDate.Get_String()}";

            Get_IncomeStatement(startDate, endDate, out Dictionary<FinancialHistoryType, int> statement, 
                out int incRecurringTotal, out int incTotal, out int expRecurringTotal, out int expTotal);
            // Every inspector row gets a value. A type with no entries in the range shows 0.
            for (int i = 0; i < typeStatements.Length; i++)
            {
                if (statement.ContainsKey(typeStatements[i].Type))
                typeStatements[i].Do_SetValue(statement[typeStatements[i].Type]);
                else typeStatements[i].Do_SetValue(0);
            }

            incomeRecuringTotal.Do_SetValue(incRecurringTotal);
            incomeTotal.Do_SetValue(incTotal);

            expenseRecuringTotal.Do_SetValue(expRecurringTotal);
            expenseTotal.Do_SetValue(expTotal);

            // Result rows are income minus expenses as summed, once for the recurring subset and
            // once for everything.
            resultRecuring.Do_SetValue(incRecurringTotal - expRecurringTotal);
            resultTotal.Do_SetValue(incTotal - expTotal);
        }

        /// <summary>
        /// Sums every history entry whose day falls in the inclusive range. Each entry adds to its
        /// type's total, to either the income or the expense total, and to the matching recurring
        /// total when it is recurring. For example, recurring income of 100 on day 14 and a
        /// non-recurring expense of 30 on day 15 give incTotal 100, incRecurringTotal 100, expTotal
        /// 30 and expRecurringTotal 0. The method always returns true.
        /// </summary>
        public static bool Get_IncomeStatement(GameDate startDate, GameDate endDate, out Dictionary<FinancialHistoryType, int> statements,
            out int incRecurringTotal, out int incTotal, out int expRecurringTotal, out int expTotal)
        {
            statements = new Dictionary<FinancialHistoryType, int>();

            incRecurringTotal = 0;
            incTotal = 0;

            expRecurringTotal = 0;
            expTotal = 0;

            int startDay = startDate.Get_TotalDays();
            int endDay = endDate.Get_TotalDays();
            foreach (var f in FinanceManager.Instance.Get_FinancialHistory())
            {
                if (f.Day >= startDay && f.Day <= endDay)
                {
                    // A type appears in the dictionary only once it has an entry in range, which
                    // is why Do_SetStatement checks ContainsKey.
                    if (!statements.ContainsKey(f.Type))
                    {
                        statements.Add(f.Type, 0);
                    }
                    statements[f.Type] += f.Amount;
                    if (f.Get_IsIncome())
                    {                        
                        incTotal += f.Amount;                        
                        if (f.Get_IsRecurring())
                        {
                            incRecurringTotal += f.Amount;
                        }
                    }
                    else
                    {
                        expTotal += f.Amount;
                        if (f.Get_IsRecurring())
                        {
                            expRecurringTotal += f.Amount;
                        }
                    }
                }
            }

            return true;
        }
    }
}
