/*
 * Base class for windows opened from a building. It remembers the building, shows the name from
 * the building's data entry, and applies that data again every time the window is shown, for
 * example when a window above it closes.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public abstract class Window_Building : Window
    {
        [Header("Building Window")]
        [SerializeField] private LocalizationText nameText;

        protected readonly FinancialHistoryType upgradeType = FinancialHistoryType.Exp_Construction;

        private Instance_Building building;

        public virtual void Do_SetWindow(Instance_Building building)
        {
            this.building = building;
            var data = building.Get_DataEntry();
            // The name text is optional; subclasses that have none skip this step.
            if (nameText != null)
            {
                nameText.Do_SetText(data.name);
            }
        }

        public override void Do_ShowWindow(bool delay = true, bool fromUp = true)
        {
            base.Do_ShowWindow(delay, fromUp);

            if (building != null)
            {
                Do_SetWindow(building);
            }
        }
    }

}
