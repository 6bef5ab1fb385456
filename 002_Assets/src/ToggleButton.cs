/*
 * Keeps a selected flag and shows it through the MH_Button default color and two object groups
 * that are always set opposite to each other. A button press flips the flag and reports the new
 * value to the single subscriber.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class ToggleButton : MonoBehaviour{
		#region VARIABLES
		[SerializeField] private MH_Button button = null;
		[SerializeField] private Color selectedColor = default;
		[SerializeField] private Color unselectedColor = default;
		[SerializeField] private GameObject[] selectedObjects = null;
		[SerializeField] private GameObject[] unselectedObjects = null;
		[SerializeField] private TextMeshProUGUI[] text = null;

		/// <summary>
		/// Starts false, but no visuals are applied until Do_SetSelected is first called.
		/// </summary>
		private bool isSelected;
		private Action<bool> onToggled;
		#endregion

		#region UNITY_CALLS
		private void Awake(){
			// Setup button interactions
			button.onInteracted.AddListener(on_ButtonPressed);
		}
		#endregion

		#region DO_CALLS
		public bool Get_IsSelected(){
			return isSelected;
		}

		/// <summary>
		/// Replaces any earlier callback rather than adding one.
		/// </summary>
		public void Do_Subscribe(Action<bool> onToggled){
			this.onToggled = onToggled;
		}

		// Manually set selected state
		public void Do_SetSelected(bool isSelected){
			// Setting the state directly never invokes onToggled. Only a press does.
			this.isSelected = isSelected;

			// Update button color
			button.Do_SetDefaultColor(isSelected ? selectedColor : unselectedColor);

			// Update selected and unselected objects
			for (int i = 0; i < selectedObjects.Length; i++){
				selectedObjects[i].SetActive(isSelected);
			}

			for (int i = 0; i < unselectedObjects.Length; i++){
				unselectedObjects[i].SetActive(!isSelected);
			}
		}

		// Update button text
		public void Do_SetText(string text){
			// Writes the same string to every text in the array.
			for (int i = 0; i < this.text.Length; i++){
				this.text[i].text = text;
			}
		}

		// Enable/disable button interaction
		public void Do_SetInputEnabled(bool isEnabled){
			button.Do_SetInputEnabled(isEnabled);
		}
		#endregion

		#region CLICK_CALLS
		// Handle button press
		private void on_ButtonPressed(){
			// Toggle selected state
			Do_SetSelected(!isSelected);
			// Runs after Do_SetSelected, so the listener already sees the new color and objects.
			onToggled?.Invoke(isSelected);
		}
		#endregion
	}
}
