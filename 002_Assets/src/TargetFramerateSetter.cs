/*
 * Sets the application's target frame rate from a serialized value at Start.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class TargetFramerateSetter : MonoBehaviour
	{
		[SerializeField] private int targetFramerate = 60;

		private void Start() => Application.targetFrameRate = targetFramerate;
	}
}
