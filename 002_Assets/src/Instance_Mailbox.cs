/*
 * A mailbox that can be recolored, opens a mail window, and shows a blue exclamation icon while
 * the mail schedule has unread mail. The check runs at each day start or when Do_CheckUnreadMail
 * is called.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_Mailbox : Instance_Building
    {
        [Header("Mailbox")]
        [SerializeField] private new Renderer renderer;
        [SerializeField] private Color defaultColor;

        public override bool Get_Color(out Color color)
        {
            color = renderer.material.color;
            return true;
        }

        public override bool Get_DefaultColor(out Color color)
        {
            color = defaultColor;
            return true;
        }

        public override bool Get_CanBeColored() => true;
        public override bool Get_HasContextWindow() => true;

        public override void Do_ShowContextWindow()
        {
            MiriNor.Singleton<WindowManager>.Instance.Do_AddWindow<Window_Mailbox>(false).Do_SetWindow(this);
        }

        /// <summary>
        /// The base stores the color; a fully transparent color is then shown as defaultColor.
        /// </summary>
        public override void Do_SetColor(Color color)
        {
            base.Do_SetColor(color);
            if (color.a == 0)
            {
                color = defaultColor;
            }
            renderer.material.color = color;
        }

        public void Do_CheckUnreadMail()
        {
            bool hasUnreadMail = MiriNor.Singleton<ScheduleManager_Mail>.Instance.Get_HasUnreadMail();
            exclemationIcon.Do_SetExclemationState(hasUnreadMail ? ExclemationState.Blue : ExclemationState.NONE);
        }

        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);
            Do_CheckUnreadMail();
        }
    }
}
