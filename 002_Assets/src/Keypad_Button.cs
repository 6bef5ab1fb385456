/*
 * Shows its configured character on its label and passes that character to a single subscriber
 * when pressed. Do_Subscribe replaces any earlier callback. Keypad sets the callback in its own
 * Awake.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class Keypad_Button : MonoBehaviour{
		#region VARIABLES
		[SerializeField] private string character = null;
		[SerializeField] private TextMeshProUGUI tmp = null;
		[SerializeField] private MH_Button button = null;

		private Action<string> onPressed;
		#endregion

		#region UNITY_CALLS
		private void Awake(){
			button.onInteracted.AddListener(on_ButtonPressed);
			tmp.text = character + "";
		}
		#endregion

		#region DO_CALLS
		public void Do_Subscribe(Action<string> onPressed){
			this.onPressed = onPressed;
		}
		#endregion

		#region BUTTON_CALLS
		private void on_ButtonPressed(){
			onPressed?.Invoke(character);
		}
		#endregion
	}
}
