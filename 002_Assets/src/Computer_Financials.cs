/*
 * A computer screen that, before showing, activates the income statement and fills it for the
 * current game date, then runs the base show step.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Computer_Financials : Computer_Screen
    {
        [SerializeField]
        Computer_IncomeStatement incomeStatement;

        protected override void on_BeforeShow()
        {
            incomeStatement.gameObject.SetActive(true);
            incomeStatement.Do_SetStatement(TimeManager.Instance.CurrentDate);
            base.on_BeforeShow();
        }
    }
}
