/*
 * A building whose only added behaviour is opening a shed window bound to itself when selected.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class Instance_Shed : Instance_Building
	{
		public override bool Get_HasContextWindow()
		{
			return true;
		}

		public override void Do_ShowContextWindow()
		{
			WindowManager.Instance.Do_AddWindow<Window_Shed>(false).Do_SetWindow(this);
		}
	}
}
