using UnityEngine;

namespace MiriNor
{
	// Singleton for Popups, you can of course have multiple WindowManager at the same time
	public class WindowManager_Popups : WindowManager
	{
		// Popups singleton
		public static WindowManager PopupInstance { get; private set; }

		protected override void Awake()
		{
			// The latest instance to wake replaces any earlier PopupInstance.
			PopupInstance = this;
			isSingleton = false;
			base.Awake();
		}
	}
}
