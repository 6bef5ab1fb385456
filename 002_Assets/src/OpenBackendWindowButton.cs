using MiriNor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SELTAVEL
{
	/// <summary>
	/// This opens the backend window after a quick multi click
	/// </summary>
	public class OpenBackendWindowButton : MonoBehaviour, IPointerDownHandler
	{
		[SerializeField] private MH_Interactable button;
		
		private float lastTouchTime;
		private int touchCount;

		private void Awake()
		{
			button.onInteracted.AddListener(on_Button);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			on_Button();
		}

		private void on_Button()
		{
			// Five presses, each within 0.3 s of the previous one, are needed; a longer gap
			// restarts the count.
			if(Time.time - lastTouchTime > 0.3f)
				touchCount =  0; // reset it if more than 300ms has passed

			lastTouchTime =  Time.time;
			touchCount    += 1;
			
			// Ignore this click if we havent reached 5 yet
			if(touchCount <  5)
				return;

			touchCount = 0; // Reset multiclick
			
			if(Window_Dev_Access.Get_HasAccess())
			{
				Singleton<WindowManager>.Instance.Do_AddWindow<Window_Dev_Backends>();
				return;
			}

			// Without access, the access window opens first and opens the backends window from its
			// callback.
			var window = Singleton<WindowManager>.Instance.Do_AddWindow<Window_Dev_Access>();
			window.Do_SetWindow(() => { Singleton<WindowManager>.Instance.Do_AddWindow<Window_Dev_Backends>(true); });
			
		}


		
	}
}
