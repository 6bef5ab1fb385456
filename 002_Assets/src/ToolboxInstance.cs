/*
 * Pressing this mesh opens a Window_Shed through the WindowManager singleton and hands it the
 * serialized shed.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class ToolboxInstance : TouchableMesh{
		#region VARIABLES
		[SerializeField] private Instance_Shed shed = null;
		#endregion

		#region INPUT_CALLS
		public override void Input_OnPressed(){
			Singleton<WindowManager>.Instance.Do_AddWindow<Window_Shed>(false).Do_SetWindow(shed);
		}
		#endregion
	}
}
