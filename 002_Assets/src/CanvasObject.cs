/*
 * Switches each canvas in the inherited instance list to screen-space-camera rendering and assigns
 * the given camera, or none when called without one.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class CanvasObject : TrackInstances<CanvasObject>{
		#region VARIABLES
		[SerializeField] private Canvas canvas = null;
		#endregion

		#region DO_CALLS
		public static void Do_SetCamera(Camera camera = null){
			foreach (var instance in _instanceList){
				instance.canvas.renderMode = RenderMode.ScreenSpaceCamera;
				instance.canvas.worldCamera = camera;
			}
		}
		#endregion
	}
}
