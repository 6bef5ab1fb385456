/*
 * Shows a button only while the camera zoom percentage is above 0.6. Pressing it sends the camera
 * to look at a height-zero point built from the camera position.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
	public class ZoomOutButton : MonoBehaviour
	{
		[SerializeField] private MH_Interactable button;

		private bool ignoreButton;
		
		private Transform dummyPoint;
    
		private void Awake()
		{
			button.onInteracted.AddListener(on_ButtonPressed);

			CameraControls.onDistanceChange.AddListener(on_ZoomChange);
			// Called once with a dummy 0 to set the starting visibility; the argument is ignored.
			on_ZoomChange(0);

			dummyPoint = new GameObject("ZoomOutButton_DummyPoint").transform;
		}

		private void OnDestroy()
		{
			CameraControls.onDistanceChange.RemoveListener(on_ZoomChange);
		}
    
		private void on_ButtonPressed()
		{
			if(ignoreButton)
				return;
			
			var camPos = CameraControls.Instance.Get_CameraPosition();
			dummyPoint.position = new Vector3(camPos.x, 0, camPos.y);
			
			// Blocks further presses until the camera move's completion callback clears the flag.
			ignoreButton = true;
			CameraControls.Instance.Do_LookAtTransform(dummyPoint, 0.2f, 1, EaseType.Cubic_InOut, CalculateType.HeightPercentage, delegate
			{
				ignoreButton = false;
			});
		}

		private void on_ZoomChange(float zoomDistance)
		{
			var percent = CameraControls.Instance.Get_ZoomPercentage();
			gameObject.SetActive(percent > 0.6f);
		}

		
	}
}
