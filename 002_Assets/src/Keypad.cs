/*
 * Runs a code-entry pad. Each Keypad_Button sends its character to on_Input, which appends it to
 * the input list. The display shows one entry per text slot and a dash for each empty slot; for
 * example, four slots with input "1","2" show 1, 2, -, -. Enter joins all entries, including any
 * beyond the visible slots, and compares the result with the password from Do_SetKeypad. Match or
 * mismatch flashes the texts green or red while raycastBlocker blocks presses. Only a match calls
 * onUnlocked, and wrong input is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class Keypad : MonoBehaviour{
		#region VARIABLES
		private string password = string.Empty;
		[SerializeField] private TextMeshProUGUI[] inputText = null;
		[SerializeField] private Keypad_Button[] characterButtons = null;
		[SerializeField] private MH_Button deleteKey = null;
		[SerializeField] private MH_Button enterKey = null;
		[SerializeField] private MH_Button closeButton = null;
		[SerializeField] private GameObject raycastBlocker = null;

		private List<string> input = new List<string>(); // Keypad input
		private Action onUnlocked; // When password is entered
		private Action onCancelled; // When keypad is exited
		#endregion

		#region UNITY_CALLS
		private void Awake(){
			// Setup button interactions
			deleteKey.onInteracted.AddListener(on_DeleteKey);
			enterKey.onInteracted.AddListener(on_EnterKey);
			closeButton.onInteracted.AddListener(on_CloseButton);
			foreach (var button in characterButtons){
				button.Do_Subscribe(on_Input);
			}

			do_SetInputText();
		}
		#endregion

		#region DO_CALLS
		public void Do_SetKeypad(string password, Action onUnlocked, Action onCancelled){
			this.password = password;
			this.onUnlocked = onUnlocked;
			this.onCancelled = onCancelled;

			// Clears the blocker that a previous close may have left on.
			raycastBlocker.SetActive(false);
		}

		// Update displayed input
		private void do_SetInputText(){
			for (int i = 0; i < inputText.Length; i++){
				inputText[i].text = i < input.Count ? input[i] + "" : "-";
			}
		}

		// Show feedback for correct/incorrect password
		private void do_InputFeedback(Color colorFeedback, Action onComplete){
			// Block input during feedback

			raycastBlocker.SetActive(true);

			// Lerp text to the feedback color then back to the start color

			Color startColor = inputText.First().color;
			// Eases from the first text's color to the feedback color over 0.2 seconds, then back
			// over 0.3 seconds. The blocker lifts and onComplete runs only after the second lerp
			// finishes.
			StartCoroutine(Coroutines.Lerp(f =>{
				Color color = Color.Lerp(startColor, colorFeedback, f);
				foreach (var t in inputText){
					t.color = color;
				}
			}, 0.2f, EaseType.InOut, onComplete: () =>{
				StartCoroutine(Coroutines.Lerp(f =>{
					Color color = Color.Lerp(colorFeedback, startColor, f);
					foreach (var t in inputText){
						t.color = color;
					}
				}, 0.3f, EaseType.In, onComplete: () =>{
					raycastBlocker.SetActive(false);
					onComplete?.Invoke();
				}));
			}));
		}
		#endregion

		#region INPUT_CALLS
		// Handle delete key press
		private void on_DeleteKey(){
			if (input.Count == 0)
				return;

			// Removes only the most recent character.
			input.RemoveAt(input.Count - 1);

			do_SetInputText();
		}

		// Handle enter key press
		private void on_EnterKey(){
			// Check if input matches password

			string inputString = string.Empty;
			foreach (var c in input){
				inputString += c;
			}

			// An exact, case-sensitive string comparison.
			if (inputString == password){
				do_InputFeedback(Color.green, onUnlocked);
			} else{
				// Show incorrect feedback
				do_InputFeedback(Color.red, null);
			}
		}

		// Handle close button
		private async void on_CloseButton(){
			raycastBlocker.SetActive(true);

			// The blocker stays on after this wait. Only Do_SetKeypad turns it off again.
			await Awaitable.WaitForSecondsAsync(0.3f);
			
			onCancelled?.Invoke();
		}

		// Handle character press
		private void on_Input(string character){
			input.Add(character);
			do_SetInputText();
		}
		#endregion
	}
}
