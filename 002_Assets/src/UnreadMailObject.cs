/*
 * Animates an unread-mail marker in time with RhythmManager. The coroutine starts on each enable,
 * and Unity stops it when the object is deactivated.
 */
using System.Collections;
using MiriNor;
using UnityEngine;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class UnreadMailObject : MonoBehaviour{
		#region VARIABLES
		[SerializeField] private Transform rotateAnchor = null;
		[SerializeField] private Transform heightAnchor = null;
		[SerializeField] private float toHeight = 0;
		#endregion

		#region UNITY_CALLS
		private void OnEnable(){
			StartCoroutine(routine_Animation());
		}
		#endregion

		#region ROUTINES
		private IEnumerator routine_Animation(){
			Vector3 startPos = Vector3.zero;
			Vector3 endPos = new Vector3(0f, toHeight, 0f);

			Vector3 angle = Vector3.zero;
			while (true){
				// Bobs between the origin and toHeight, using the eased bounce value as the lerp
				// factor.
				heightAnchor.localPosition = Vector3.Lerp(startPos, endPos, FrankMath.easeInOutSine(RhythmManager.BounceCount));

				// A quarter turn per count: a FourCount of 2 gives 0.5, which is 180 degrees.
				// Mathf.Lerp clamps the factor at 360 degrees.
				angle.y = Mathf.Lerp(0, 360f, RhythmManager.FourCount * 0.25f);
				rotateAnchor.localEulerAngles = angle;
				yield return null;
			}
		}
		#endregion
	}
}
