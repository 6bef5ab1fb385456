/*
 * On selection, forwards gizmo drawing to the parent through Do_DrawGizmos.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class GizmosSelectedChild : MonoBehaviour
	{
		void OnDrawGizmosSelected()
		{
			transform.parent.gameObject.SendMessage("Do_DrawGizmos");
		}
	}
}
