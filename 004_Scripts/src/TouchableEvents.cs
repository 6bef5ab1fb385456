/*
 * Fans the input manager's touch callbacks out to ITouchable listeners on one object. InputManager
 * calls OnStartTouch on press, OnHolding each frame while the touch stays on this object,
 * OnEndTouch on release or when the touch slides away, and OnPressed right after OnEndTouch when a
 * single touch is released still on it. Each event goes first to visualFeedback, then either to
 * the hijacking target alone or to every listener in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Parent object for ITouchable functions.
    /// Send Input events to a list of ITouchable instances.
    /// </summary>
    public class TouchableEvents : MonoBehaviour
    {
        [SerializeField] private Touchable visualFeedback;
        [SerializeField] private Touchable[] listeningFor;

        public HijackTokenKeeper<ITouchable> hijackInput { get; private set; }

        //Collection to Send to
        private List<ITouchable> listeningList = new List<ITouchable>();

        private void Awake()
        {
            hijackInput = new HijackTokenKeeper<ITouchable>();

            //No duplicates
            for (int i = 0; i < listeningFor.Length; i++)
            {
                // Going through the add method drops repeated entries from the inspector array.
                Do_AddListeningForInterface(listeningFor[i]);
            }
        }

        //Add and Remove interfaces from the list
        public void Do_AddListeningForInterface(ITouchable touchable)
        {
            if (!listeningList.Contains(touchable))
                listeningList.Add(touchable);
        }

        public void Do_RemoveListeningForInterface(ITouchable touchable)
        {
            // Adds never create duplicates, so a single Remove takes the interface out completely.
            if (listeningList.Contains(touchable))
                listeningList.Remove(touchable);
        }

        //Events
        public void OnStartTouch(Vector3 worldPosition)
        {
            //Visual Feedback is separate from HijackInput
            visualFeedback?.Input_OnStartTouch(worldPosition);

            // While hijacked, the listener list is skipped entirely; if Get_Hijack returns null,
            // no listener receives the event at all.
            if (hijackInput.Get_IsHijacked())
            {
                hijackInput.Get_Hijack()?.Input_OnStartTouch(worldPosition);
            }
            else
            {
                //Default
                for (int i = 0; i < listeningList.Count; i++)
                    listeningList[i].Input_OnStartTouch(worldPosition);
            }
        }

        public void OnHolding()
        {
            visualFeedback?.Input_OnHolding();

            if (hijackInput.Get_IsHijacked())
            {
                hijackInput.Get_Hijack()?.Input_OnHolding();
            }
            else
            {
                //Default
                for (int i = 0; i < listeningList.Count; i++)
                    listeningList[i].Input_OnHolding();
            }
        }

        public void OnEndTouch()
        {
            visualFeedback?.Input_OnEndTouch();

            if (hijackInput.Get_IsHijacked())
            {
                hijackInput.Get_Hijack()?.Input_OnEndTouch();
            }
            else
            {
                //Default
                for (int i = 0; i < listeningList.Count; i++)
                    listeningList[i].Input_OnEndTouch();
            }
        }

        public void OnPressed()
        {
            visualFeedback?.Input_OnPressed();

            if (hijackInput.Get_IsHijacked())
            {
                hijackInput.Get_Hijack()?.Input_OnPressed();
            }
            else
            {
                //Default
                for (int i = 0; i < listeningList.Count; i++)
                    listeningList[i].Input_OnPressed();
            }
        }
    }
}
