/*
 * Adds an inspector button, via NaughtyAttributes, that gives 100000 money through FinanceManager
 * with history type NONE.
 */
using MiriNor;
using NaughtyAttributes;

namespace SELTAVEL
{
    public class SaveFileEditor : GameManager_GameSimulation
    {
        [Button("Give money")]
        private void do_GiveMoney()
        {
            Singleton<FinanceManager>.Instance.Do_AddMoney(100000, FinancialHistoryType.NONE);
        }
    }
}
