using MiriNor;

namespace SELTAVEL
{
    /// <summary>
    /// FinanceManager in the Manager/AssistantManager form: mortgages and history as assistants.
    /// The money itself stays with FinanceManager; nothing creates this manager yet, so FinanceManager's save keys are written once.
    /// </summary>
    public class NewFinanceManager : Manager<NewFinanceManager>
    {
        public FinancialHistoryManager financialHistoryManager;

        public NewFinanceManager(ReferenceGroup referenceGroup) : base(referenceGroup, true)
        {
        }

        protected override string get_DataKey()
        {
            // This manager uses FinanceManager's data key, so both read and write the same save
            // entry.
            return FinanceManager.dataKey;
        }

        protected override void do_InitAssistantManagers(ReferenceGroup referenceGroup)
        {
            // Only the history assistant is kept in a field; the mortgage manager is registered
            // but not stored here.
            financialHistoryManager = do_AddAssistantManager(new FinancialHistoryManager(referenceGroup, this));
            do_AddAssistantManager(new MortgageManager(referenceGroup, this));
        }

        /// <summary>
        /// This passes straight through to the FinanceManager singleton, which holds the money.
        /// </summary>
        public void Do_ForceSubtractMoney(int amount, int day, FinancialHistoryType type)
        {
            Singleton<FinanceManager>.Instance.Do_ForceSubtractMoney(amount, day, type);
        }
    }
}
