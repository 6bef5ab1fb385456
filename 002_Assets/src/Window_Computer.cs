/*
 * A computer window made of a start screen and several program screens. A static `instance` tracks
 * the live window. Do_OpenComputer either switches program on that window with animation, or
 * creates the window through WindowManager and opens the program instantly. The first show hides
 * every screen instantly. Each show disables the HUD through a token, which Do_Destroy returns.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace SELTAVEL
{
    public class Window_Computer : Window
    {
        /// <summary>
        /// Set in Awake. It is cleared in OnDestroy only if it still points to this window, so an
        /// older window's destruction cannot clear a newer one.
        /// </summary>
        static Window_Computer instance;

        [Header("Computer")]
        [SerializeField]
        MH_Button screenPowerButton;
        [SerializeField]
        Computer_Start start;
        [SerializeField]
        Computer_Screen[] computerPrograms;
        
        bool isFirstOpen = true;
        
        ActionTokenGroup disableHud;
        
        protected override void Awake()
        {                
            base.Awake();
            instance = this;
            screenPowerButton.onInteracted.AddListener(on_CloseButton);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public override void Do_ShowWindow(bool delay, bool fromUp)
        {
            // Only the first show resets every screen to hidden, and it does so instantly.
            if (isFirstOpen)
            {
                isFirstOpen = false;
                start.Do_Hide(true);
                foreach (Computer_Screen c in computerPrograms)
                {
                    c.Do_HideScreen(true);
                }
            }
            GameHud.Do_DisableHUD(ref disableHud); 
            base.Do_ShowWindow(delay, fromUp);        
        }

        public void Do_OpenProgram(ComputerProgram program, bool instant)
        {
            // Every screen is hidden first, and only the first one whose Program matches is shown.
            // If none matches, all screens stay hidden.
            foreach (Computer_Screen c in computerPrograms)
            {
                c.Do_HideScreen(instant);
            }
            foreach (Computer_Screen c in computerPrograms)
            {
                if (c.Program == program)
                {
                    Debug.Log("Found program: " + c.gameObject.name);
                    Debug.Log(instant);
                    c.Do_ShowScreen(instant);
                    Debug.Log(c.gameObject.activeSelf);
                    return;
                }
            }
        }

        public override void Do_Destroy()
        {
            disableHud?.Do_Return();
            base.Do_Destroy();
        }

        public static void Do_OpenComputer(ComputerProgram activeProgram)
        {
            if(instance != null)
            {
                instance.Do_OpenProgram(activeProgram, false);
            }
            else
            {
                // A newly created window shows the program instantly instead of animating from the
                // start screen.
                WindowManager.Instance.Do_AddWindow<Window_Computer>(false).Do_OpenProgram(activeProgram, true);
            }
        }
    }
}
