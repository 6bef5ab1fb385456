/*
 * A singleton menu button that opens the computer window when pressed and can be hidden through
 * hideButtonTokens.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SELTAVEL
{
	/// <summary>
	/// This opens the computer window from the menu
	/// </summary>
	public class OpenTabletButton : Singleton<OpenTabletButton>
	{
		[SerializeField] private MH_Interactable button;

		public ActionTokenKeeper hideButtonTokens { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			
			button.onInteracted.AddListener(on_ButtonPressed);

			// The keeper calls on_HideButton, which deactivates this object when passed true and
			// reactivates it when passed false.
			hideButtonTokens = new ActionTokenKeeper(on_HideButton);
		}
		private void on_ButtonPressed()
		{
			Singleton<WindowManager>.Instance.Do_AddWindow<Window_Computer>();
		}
		private void on_HideButton(bool hideButton)
		{
			gameObject.SetActive(!hideButton);
		}
	}
}
