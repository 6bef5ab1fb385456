/*
 * Building window for a paddock. After the shared building setup it shows the paddock's maximum
 * horse count and current horse count as two separate plain numbers.
 */
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Paddock : Window_Building
    {
        [Header("Paddock")]
        [SerializeField] private TextMeshProUGUI maxCapacityText;
        [SerializeField] private TextMeshProUGUI occupiedText;

        private Instance_Paddock paddock;

        public void Do_SetWindow(Instance_Paddock paddock)
        {
            base.Do_SetWindow(paddock);
            this.paddock = paddock;

            maxCapacityText.text = paddock.Get_MaxHorseCount().ToString();
            occupiedText.text = paddock.Get_HorseCount().ToString();
        }
    }
}
