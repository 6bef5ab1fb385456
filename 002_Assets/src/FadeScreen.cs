/*
 * Drives a full-screen CanvasGroup overlay that starts hidden and inactive. Do_FadeIn eases alpha
 * to 0 over 0.3 seconds and then deactivates the object, Do_FadeOut eases it to 1 over 0.2 seconds
 * and leaves it shown, and Do_ShowBlack snaps it to 1. Each call stops the running fade first so
 * two lerps never write alpha at once. Fades start from the current alpha, so an interrupted fade
 * continues from where it stopped.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class FadeScreen : MonoBehaviour{
		#region VARIABLES
		[SerializeField] private CanvasGroup canvasGroup = null;

		private Coroutine routine;
		#endregion

		#region UNITY_CALLS
		private void Awake(){
			canvasGroup.alpha = 0f;
			gameObject.SetActive(false);
		}
		#endregion

		#region DO_CALLS
		public void Do_ShowBlack(){
			if (routine != null)
				StopCoroutine(routine);

			canvasGroup.alpha = 1;
			gameObject.SetActive(true);
		}

		public void Do_FadeIn(){
			if (routine != null)
				StopCoroutine(routine);

			gameObject.SetActive(true);

			routine = StartCoroutine(Coroutines.FloatLerp(alpha => canvasGroup.alpha = alpha, canvasGroup.alpha, 0, 0.3f, EaseType.Out, onComplete: () => gameObject.SetActive(false)));
		}

		public void Do_FadeOut(){
			if (routine != null)
				StopCoroutine(routine);

			gameObject.SetActive(true);

			routine = StartCoroutine(Coroutines.FloatLerp(alpha => canvasGroup.alpha = alpha, canvasGroup.alpha, 1, 0.2f, EaseType.InOut));
		}
		#endregion
	}
}
