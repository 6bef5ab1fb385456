/*
 * Adds an on/off state to the colored button. Each change swaps between two color sets and
 * activates either the selected or the unselected object list. User clicks flip the state and
 * raise onToggled. Awake applies the starting state instantly, and subclasses override
 * do_SetSelectedState to add their own visuals.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace MiriNor
{
	public class MH_Toggle : MH_ButtonColored
	{
		[Header("Toggle")]
		[SerializeField] public UnityEvent<bool> onToggled;
		[Space]
		[SerializeField] private GameObject[] selectedObjects;
		[SerializeField] private GameObject[] unselectedObjects;
		[Space]
		[SerializeField] private ButtonColors selectedColors;
		[SerializeField] private ButtonColors unselectedColors;
        [Space]
        [SerializeField] private SoundEffect toggleOnSfx;
        [SerializeField] private SoundEffect toggleOffSfx;

        [ShowNonSerializedField] private bool isSelected;
		public bool IsSelected => isSelected;


		protected override void Awake()
		{
			base.Awake();

			do_SetSelectedState(true);
		}

		/// <summary>
		/// Sets the state from code; passing invoke as false updates the visuals without raising
		/// onToggled.
		/// </summary>
		public void Do_SetSelected(bool isSelected, bool instant = false, bool invoke = true)
		{
			this.isSelected = isSelected;
			do_SetSelectedState(instant);

			if (invoke) onToggled?.Invoke(isSelected);
        }
		protected virtual void do_SetSelectedState(bool instant = false)
		{
			Do_SetButtonColors(isSelected ? selectedColors : unselectedColors);

			for (int i = 0; i < selectedObjects.Length; i++) selectedObjects[i].SetActive(isSelected);
			for (int i = 0; i < unselectedObjects.Length; i++) unselectedObjects[i].SetActive(!isSelected);
		}
		/// <summary>
		/// On pointer up, the off sound plays while isSelected is true and the on sound plays
		/// otherwise; all other events use the base class sounds.
		/// </summary>
		protected override void do_PlaySoundEffect(SoundEffectType soundEffect)
		{
			if (soundEffect != SoundEffectType.PointerUp) base.do_PlaySoundEffect(soundEffect);

			else if (isSelected) toggleOffSfx?.Do_Play();
			else toggleOnSfx?.Do_Play();
		}

		protected override void on_Interacted()
		{
			// When input is disabled, nothing changes: no state flip, no sound from the base class
			// and no event.
			if (!Get_IsInputEnabled()) return;
			base.on_Interacted();

			isSelected = !isSelected;
			do_SetSelectedState();

			onToggled?.Invoke(isSelected);
		}
	}
}
