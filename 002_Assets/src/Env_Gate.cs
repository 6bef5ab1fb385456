/*
 * A touchable gate that shows a name on all of its text meshes. Awake registers the gate with
 * TouchableEvents as an ITouchable. On press, the gate opens Window_Gate for itself and turns the
 * camera towards it. The holding and touch start/end callbacks do nothing.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Env_Gate : MonoBehaviour, ITouchable
    {
        [SerializeField]
        private ColliderObject colliderObject;
        [SerializeField]
        private TouchableEvents touchableEvents;
        [SerializeField]
        private TextMeshPro[] nameText;

        private void Awake()
        {
            touchableEvents.Do_AddListeningForInterface(this);
        }
        /// <summary>
        /// Fills every name label with the company name held by the GameManagerBase singleton.
        /// </summary>
        public void Do_SetGate()
        {
            string companyName = Singleton<GameManagerBase>.Instance.Get_CompanyName();
            Do_SetText(companyName);
        }
        public void Do_SetText(string text)
        {
            foreach (var textItem in nameText)
            {
                textItem.text = text;
            }
        }

        /// <summary>
        /// The window receives this gate through Do_SetWindow, so the window can call back into it,
        /// for example through Do_SetText.
        /// </summary>
        public void Input_OnPressed()
        {
            Singleton<WindowManager>.Instance.Do_AddWindow<Window_Gate>().Do_SetWindow(this);
            Singleton<CameraControls>.Instance.Do_LookAtTransform(transform);
        }
        public void Input_OnHolding()
        {
        }

        public void Input_OnStartTouch(Vector3 worldPosition)
        {
        }

        public void Input_OnEndTouch()
        {
        }
    }
}
