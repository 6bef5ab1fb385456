/*
 * Clock display that updates the hour and minute on every minute step from TimeManager. It
 * refreshes the date together with the time whenever it is enabled. The listener is added in Start
 * and removed in OnDestroy.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Computer_Clock : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI timeHourText = null;
        [SerializeField] private TextMeshProUGUI timeMinuteText = null;
        [SerializeField] private LocalizationText dateText = null;

        private void Start()
        {
            TimeManager.onNewMinuteStep.AddListener(Do_UpdateTime);
        }

        private void OnDestroy()
        {
            TimeManager.onNewMinuteStep.RemoveListener(Do_UpdateTime);
        }

        private void OnEnable()
        {
            Do_UpdateDate();
        }

        public void Do_UpdateTime()
        {
            // The "00" format pads to two digits, so 7 becomes "07".
            timeHourText.text = Singleton<TimeManager>.Instance.CurrentTime.Hour.ToString("00");
            timeMinuteText.text = Singleton<TimeManager>.Instance.CurrentTime.Minute.ToString("00");
        }

        public void Do_UpdateDate()
        {
            dateText.Do_SetText(Singleton<TimeManager>.Instance.CurrentDate.Get_Text());
            Do_UpdateTime();
        }
    }
}
