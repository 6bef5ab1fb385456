using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class RadioInstance : TouchableMesh{
		#region VARIABLES
		[SerializeField] private Transform animateTransform = null; // The transform to animate

		private bool isPlayingAnimation; // Flag to track if animation is currently running
		#endregion

		#region UNITY_CALLS
		/// <summary>
		/// Disabling stops this object's coroutines, so the animation is restarted here if music is
		/// still playing.
		/// </summary>
		void OnEnable(){
			// Check if music is playing and start animation
			if (IsPlayingMusic)
				do_PlayAnimation();
		}

		void OnDisable(){
			// Kept in step with the coroutines that stop on disable.
			isPlayingAnimation = false;
		}
		#endregion

		#region INPUT_CALLS
		public override void Input_OnPressed(){
			// Play the next clip and update animation accordingly
			Singleton<MusicManager>.Instance.Do_PlayNextClip();
			// Skips the work when the animation already matches playback after the clip change.
			if (IsPlayingMusic == isPlayingAnimation)
				return;

			if (IsPlayingMusic)
				do_PlayAnimation();
			else
				do_ResetAnimation();
		}
		#endregion

		#region DO_CALLS
		private bool IsPlayingMusic{
			// False when no MusicManager instance exists.
			get => Singleton<MusicManager>.Instance != null && Singleton<MusicManager>.Instance.Get_IsPlaying();
		}

		private void do_ResetAnimation(){
			// Also stops the lerps started by routine_Animation, because they run on this
			// component.
			StopAllCoroutines();
			isPlayingAnimation = false;
			// Reset animation transform
			animateTransform.localScale = Vector3.one;
			animateTransform.localPosition = Vector3.zero;
		}

		private void do_PlayAnimation(){
			StopAllCoroutines();
			// Start coroutine to animate
			StartCoroutine(routine_Animation());
		}
		#endregion

		#region ROUTINES
		/// <summary>
		/// One loop takes 0.35 + 0.5 + 0.4 + 0.1 + 0.05 = 1.4 s. It runs until stopped by
		/// do_ResetAnimation or by disabling.
		/// </summary>
		private System.Collections.IEnumerator routine_Animation(){
			isPlayingAnimation = true; // Flag as animating

			// Reset animation transform
			animateTransform.localScale = Vector3.one;
			animateTransform.localPosition = Vector3.zero;

			// Cache WaitForSeconds objects for performance
			WaitForSeconds wait1 = new WaitForSeconds(0.35f);
			WaitForSeconds wait2 = new WaitForSeconds(0.05f);

			while (true){// Loop animation until stopped
				// Stretch transform upwards over time
				StartCoroutine(Coroutines.LocalScaleLerp(animateTransform, new(0.8f, 1.5f, 0.8f), 0.5f, EaseType.Out, CalculateType.Unscaled));
				yield return wait1; // Wait before jumping

				// Jump transform upwards
				yield return StartCoroutine(Coroutines.LocalPositionLerp(animateTransform, new(0, 0.2f, 0), 0.5f, EaseType.InOut, CalculateType.Unscaled));

				// Reset position
				yield return StartCoroutine(Coroutines.LocalPositionLerp(animateTransform, Vector3.zero, 0.4f, EaseType.Out, CalculateType.Unscaled));

				// Squish transform
				yield return StartCoroutine(Coroutines.LocalScaleLerp(animateTransform, new(1.1f, 0.7f, 1.1f), 0.1f, EaseType.In, CalculateType.Unscaled));

				yield return wait2; // Wait for a bit
			}
		}
		#endregion
	}
}
