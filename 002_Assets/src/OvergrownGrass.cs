/*
 * Represents one grass patch on the grid. It holds a click callback and gives its patch mesh a
 * random quarter-turn yaw, and both a single press and a double press pass the patch to that
 * callback.
 */
namespace SELTAVEL
{
	using System;
	using MiriNor;
	using UnityEngine;

	public class OvergrownGrass : GridObject, IDestructable
	{
		public void Do_SetGrass(Action<OvergrownGrass> onClicked)
		{
			this.onClicked = onClicked;

			// randomize
			var r = new Vector3() { y = UnityEngine.Random.Range (0, 4) * 90f };
			this.patchTransform.localEulerAngles = r;
		}

		public void Do_SelfDestruct() => UnityEngine.Object.Destroy(gameObject);

		protected override void on_ObjectPressed()
		{
			onClicked?.Invoke(this);
		}

		protected override void on_DoublePressed()
		{
			onClicked?.Invoke(this);
		}

		[HeaderAttribute("OvergrownGrass")]
		[SerializeField] private Transform patchTransform;

		private Action<OvergrownGrass> onClicked;
	}
}
