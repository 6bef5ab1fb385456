/*
 * A lamp that switches its light and glass color by game hour and can optionally be tinted. It
 * listens to the time manager's hourly event from Awake until OnDestroy. On each hour step it
 * turns on from hour 18 onward and before hour 8. Colors come from its own renderer instead of the
 * grid building.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_Decoration_Lamp : Instance_Decoration
    {
        private const int lampOnTime = 18;
        private const int lampOffTime = 8;
        
        [Header("Lamp")]
        [SerializeField] private GameObject light;
        [SerializeField, Space] private bool canBeColored;
        [SerializeField] private Renderer colorRenderer;
        [SerializeField] private Color defaultColor;
        [SerializeField, Space] private Renderer glassRenderer;
        [SerializeField] private Color glassOffColor;
        [SerializeField] private Color glassOnColor;

        protected virtual void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the handler stays registered for
            // the whole lifetime of the object.
            TimeManager.onNewHourStep.AddListener(on_HourStep);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TimeManager.onNewHourStep.RemoveListener(on_HourStep);
        }

        public override bool Get_Color(out Color color)
        {
            color = colorRenderer.material.color;
            return true;
        }

        public override bool Get_DefaultColor(out Color color)
        {
            color = defaultColor;
            return true;
        }

        public override bool Get_CanBeColored() => canBeColored;

        /// <summary>
        /// The base call still stores the color for saving. A null color falls back to
        /// defaultColor, and nothing is tinted when canBeColored is off.
        /// </summary>
        public override void Do_SetColor(Color color)
        {
            base.Do_SetColor(color);
            
            if (!canBeColored)
            {
                return;
            }
            
            colorRenderer.material.color = SavableColor.Get_IsNullColor(color) ? defaultColor : color;
        }

        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);
            do_SetLampOn(true);
        }

        private void do_SetLampOn(bool isOn)
        {
            light.SetActive(isOn);
            glassRenderer.material.color = isOn ? glassOnColor : glassOffColor;
        }

        /// <summary>
        /// Hour 20 gives 20 &gt;= 18, so the lamp turns on; hour 12 is neither &gt;= 18 nor &lt; 8,
        /// so it turns off; hour 3 is &lt; 8, so it stays on.
        /// </summary>
        private void on_HourStep()
        {
            do_SetLampOn(Singleton<TimeManager>.Instance.CurrentTime.Hour >= lampOnTime || 
                         Singleton<TimeManager>.Instance.CurrentTime.Hour < lampOffTime);
        }
    }
}
