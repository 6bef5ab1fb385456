/*
 * Opens an ObserverInfoWindow through WindowManager each time the serialized button is interacted
 * with.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
	public class ObserverInfoButton : MonoBehaviour
	{
		[SerializeField]
		private MH_Button button;
		private void Awake()
		{
			button.onInteracted.AddListener(on_ButtonPressed);
		}

		private void on_ButtonPressed()
		{
			Singleton<WindowManager>.Instance.Do_AddWindow<ObserverInfoWindow>(false);
		}
	}
}
