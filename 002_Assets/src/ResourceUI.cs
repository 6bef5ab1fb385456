/*
 * Holds the HUD counters for cash, mortgage, straw, hay, talent points and level, and feeds them
 * values from the game managers. On_NewPlaySession sets every display with a callback that
 * rebuilds the layout, then runs the update checks. After that, each On_*Updated method refreshes
 * its own counter when called. The displays' show-token keepers are passed through so other code
 * can ask for a counter to be shown.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class ResourceUI : Singleton<ResourceUI>
    {
        [SerializeField] private ResourceDisplay cashDisplay;
        [SerializeField] private ResourceDisplay mortgageDisplay;
        [SerializeField] private ResourceDisplay strawDisplay;
        [SerializeField] private ResourceDisplay hayDisplay;
        [SerializeField] private ResourceDisplay talentPointDisplay;
        [SerializeField] private ResourceDisplay levelDisplay;
        [SerializeField] private SimpleLayout layout;
        private ActionToken showCashToken;

        public ActionTokenKeeper showCashTokens => cashDisplay.showResourceTokens;
        public ActionTokenKeeper showMortgageTokens => mortgageDisplay.showResourceTokens;
        public ActionTokenKeeper showStrawTokens => strawDisplay.showResourceTokens;
        public ActionTokenKeeper showHayTokens => hayDisplay.showResourceTokens;
        public ActionTokenKeeper showTalentPointsTokens => talentPointDisplay.showResourceTokens;
        public ActionTokenKeeper showLevelTokens => levelDisplay.showResourceTokens;

        /// <summary>
        /// Only straw maps to the straw display; every other storage type gets the hay display.
        /// </summary>
        public ActionTokenKeeper showResourceTokens(StorageType type)
        {
            return type switch
            {
                StorageType.Straw => strawDisplay.showResourceTokens,
                _ => hayDisplay.showResourceTokens,
            };
        }

        public void On_NewPlaySession()
        {
            BuildingManager.Instance.Get_StorageNumbers(out int hay, out int hayCapacity, out int straw, out int strawCapacity);
            // Each display gets on_UpdateLayout as its callback for rebuilding the shared layout.
            cashDisplay .Do_SetDisplay(FinanceManager.Instance.Money, on_UpdateLayout);
            mortgageDisplay.Do_SetDisplay(FinanceManager.Instance.Get_TotalMortgageValueLeft(), on_UpdateLayout);
            strawDisplay.Do_SetDisplay(straw, on_UpdateLayout);
            hayDisplay  .Do_SetDisplay(hay, on_UpdateLayout);
            talentPointDisplay.Do_SetDisplay(UnlockManager.Instance.TalentPoints, on_UpdateLayout);
            levelDisplay.Do_SetDisplay(LevelManager.Instance.Get_Level(), on_UpdateLayout);

            // Only cash and mortgage are flashed at session start.
            cashDisplay.Do_FlashResource();
            mortgageDisplay.Do_FlashResource();

            On_CashUpdated();
            On_MortgageUpdated();
            On_StrawUpdated();
            // showCashToken is passed by ref, so the keeper can store or replace the session's
            // token in this field.
            showCashTokens.Do_RefreshToken(ref showCashToken);
        }
        public void On_CashUpdated()
        { 
            cashDisplay.Do_UpdateResourceCheck(FinanceManager.Instance.Money);
            // Cash is checked for a warning against a need of 0.
            cashDisplay.Do_WarningCheck(0);
        }
        public void On_MortgageUpdated()
        { mortgageDisplay.Do_UpdateResourceCheck(FinanceManager.Instance.Get_TotalMortgageValueLeft()); }
        public void On_StrawUpdated()
        {
            BuildingManager.Instance.Get_StorageNumbers(StorageType.Straw, out int current, out _);
            strawDisplay.Do_UpdateResourceCheck(current);
            // Straw is checked against 12 per horse, so 3 horses need 36. Hay below uses 10 per
            // horse, which gives 30.
            int needAmount = HorseManager.Instance.Get_HorseCount() * 12;
            strawDisplay.Do_WarningCheck(needAmount);
        }
        public void On_HayUpdated()
        {
            BuildingManager.Instance.Get_StorageNumbers(StorageType.Hay, out int current, out _);
            hayDisplay  .Do_UpdateResourceCheck(current);
            int needAmount = HorseManager.Instance.Get_HorseCount() * 10;
            hayDisplay.Do_WarningCheck(needAmount);
        }
        public void On_TalentPointsUpdated()
        { talentPointDisplay.Do_UpdateResourceCheck(UnlockManager.Instance.TalentPoints); }
        public void On_LevelUpdated()
        { levelDisplay.Do_UpdateResourceCheck(LevelManager.Instance.Get_Level(), false); }
        /// <summary>
        /// Storage types other than straw and hay are ignored.
        /// </summary>
        public void On_ResourceUpdated(StorageType type)
        {
            if (type == StorageType.Straw)
                On_StrawUpdated();
            else if (type == StorageType.Hay)
                On_HayUpdated();
        }
        private void on_UpdateLayout()
        {
            layout.BuildLayout();
        }

    }
}
