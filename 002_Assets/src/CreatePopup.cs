using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL{
	// ########################################## INSTANCE
	public class CreatePopup : MonoBehaviour{
		#region VARIABLES
		#endregion

		#region UNITY_CALLS
		#endregion
	}
}
