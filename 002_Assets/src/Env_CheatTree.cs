/*
 * Lets the player open the developer cheat window by holding, pressing or double-pressing a grid
 * object, first passing through the access window unless Window_Dev_Access already reports access.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Env_CheatTree : MonoBehaviour
    {
        [SerializeField]
        private GridObjectInput input;

        private void Start()
        {
            input.onHold.AddListener(do_OpenWindow);
            input.onPressed.AddListener(do_OpenWindow);
            input.onDoublePressed.AddListener(do_OpenWindow);
        }

        private void do_OpenWindow()
        {
            if(Window_Dev_Access.Get_HasAccess())
            {
                Singleton<WindowManager>.Instance.Do_AddWindow<Window_Dev_Cheats>();
            }
            else
            {
                // Without access, the cheat window is only added from the callback handed to the
                // access window, so it opens after that window invokes it.
                Singleton<WindowManager>.Instance.Do_AddWindow<Window_Dev_Access>().Do_SetWindow(() =>
                {
                    Singleton<WindowManager>.Instance.Do_AddWindow<Window_Dev_Cheats>(true);
                });
            }
        }
    }
}
