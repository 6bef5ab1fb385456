/*
 * Developer cheat buttons that add 10000 money recorded under the cheat history type, complete the
 * tutorial, or grant one unlock token.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Dev_Cheats : Window
    {
        [Header("Window Cheat")]
        [SerializeField] private MH_Button giveMoneyButton;
        [SerializeField] private MH_Button finishTutorialButton;
        [SerializeField] private MH_Button giveTalentPointButton;

        /// <summary>
        /// Each button is wired once here, and its handler acts immediately with no confirmation.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            giveMoneyButton.onInteracted.AddListener(on_GiveMoney);
            finishTutorialButton.onInteracted.AddListener(on_FinishTutorial);
            giveTalentPointButton.onInteracted.AddListener(on_GiveTalentPoint);
        }

        private void on_GiveMoney()
        {
            FinanceManager.Instance.Do_AddMoney(10000, FinancialHistoryType.CHEAT);
        }

        private void on_FinishTutorial()
        {
            QuestManager.Instance.DEBUG_CompleteTutorial();
        }

        private void on_GiveTalentPoint()
        {
            UnlockManager.Instance.Do_AddTokens(1);
        }
    }
}
