/*
 * Extends MH_Button so that onHoldButton is invoked once per frame while the pointer stays
 * pressed. Pressing raises onStartHolding and starts the repeating coroutine. Releasing or
 * dragging off the button raises onStopHolding and stops it.
 */
using System.Collections;
using MiriNor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SELTAVEL{
	// ########################################## INSTANCE
	public class HoldButton : MH_Button{
		#region VARIABLES
		[SerializeField] public UnityEvent onHoldButton = new UnityEvent();
		[SerializeField] public UnityEvent onStartHolding = new UnityEvent();
		[SerializeField] public UnityEvent onStopHolding = new UnityEvent();

		Coroutine holdRoutine;
		#endregion

		#region INPUTS_CALLS
		public override void OnPointerDown(PointerEventData eventData){
			base.OnPointerDown(eventData);

			onStartHolding?.Invoke();
			
			// Stops any earlier hold loop so a new press never leaves two loops firing
			// onHoldButton.
			if (holdRoutine != null)
				StopCoroutine(holdRoutine);

			holdRoutine = StartCoroutine(routine_Hold());
		}

		public override void OnPointerExit(PointerEventData eventData){
			base.OnPointerExit(eventData);

			onStopHolding?.Invoke();

			if (holdRoutine != null)
				StopCoroutine(holdRoutine);
		}

		public override void OnPointerUp(PointerEventData eventData){
			base.OnPointerUp(eventData);

			onStopHolding?.Invoke();
			// Releasing after already leaving the button raises onStopHolding a second time,
			// because both handlers invoke it.
			if (holdRoutine != null)
				StopCoroutine(holdRoutine);
		}
		#endregion

		#region ROUTINES
		IEnumerator routine_Hold(){
			while (true){
				onHoldButton?.Invoke();

				yield return null;
			}
		}
		#endregion
	}
}
