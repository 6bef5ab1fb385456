using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Windmill : Window_Building
    {
        [Header("Windmill")]
        [SerializeField] private TextMeshProUGUI revenueText;

        public void Do_SetWindow(Instance_Decoration_Windmill windmill)
        {
            base.Do_SetWindow(windmill);

            BuildingDataEntry windmillData = BuildingDatabase.Get_Entry(windmill.TypeID);
            int weeklyRevenue = windmillData.weeklyCosts * 4; //Weekly cost is per day so we multiply by 4 days in the active cycle.
            // This is negated so the cost figure shows as revenue. For example, a weeklyCosts of
            // -25 gives -100, which is shown as 100.
            revenueText.text = FinanceManager.Do_FormatMoney(weeklyRevenue * -1, true);
        }


    } 
}
