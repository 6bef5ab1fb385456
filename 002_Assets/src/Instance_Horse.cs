/*
 * Scene object for one stabled horse, registered in a shared instance list that the static
 * collider helper walks. Do_SetData links it to its HorseData_Stabled. It belongs to a stable box
 * and may also sit in a paddock, tracked only by currentOutsideArea. Its exclamation icon is a sub
 * icon of the stable's icon while indoors and is detached while outside. Touching it opens the
 * horse context menu; riding toggles gear and the walking animation.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
	public class Instance_Horse : TrackInstances<Instance_Horse>, IScreenshotable, ITouchable, IAddressable, IIdentifiable, IDestructable
	{
		public const int hayPerDay = 10;
		public const int strawPerDay = 12;
		public const int manurePerDay = 8;
		
		[Header("Horse")]
		[SerializeField] private string prefabKey;
		
		[SerializeField] private ColliderObject colliderObject;
		[SerializeField] private TouchableEvents touchableEvents;

		[SerializeField] private HorseAnimator animator;
		[SerializeField] private HorseEmoji emoji;
		[SerializeField] private HorseParticles particles;
		[SerializeField] private HorseCare care;
		[SerializeField] private ExclemationIcon exclemationIcon;
		[SerializeField] private GameObject[] ridingGear;
		[SerializeField] private Transform riderAnchor;
		
		// Save Data
		[SerializeField] private int idValue;
		
		// Data
		private HorseData_Stabled horseData;
		private HorseArea_Stable stableArea;
		private HorseArea_Outside currentOutsideArea;
		public HorseAnimator Animator => animator;
		public HorseEmoji Emoji => emoji;
		public HorseParticles Particles => particles;
		public HorseCare Care => care;
		
		/// <summary>
		/// Needs Do_SetData to have run, since horseData starts unset.
		/// </summary>
		public ID Get_ID() => horseData.Get_ID();
		public string Get_PrefabKey() => prefabKey;
		public HorseData_Stabled Get_HorseData() => horseData;

		#region Unity_Methods

		private void Awake()
		{
			touchableEvents.Do_AddListeningForInterface(this);
			ScreenshotOption.Do_AddScreenshotable(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			ScreenshotOption.Do_RemoveScreenshotable(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			emoji.Do_HideEmoji();
		}

		#endregion

		public void Do_SetData(HorseData_Stabled data)
		{
			horseData = data;
			// The integer form of the ID is copied into the serialized field.
			idValue = data.Get_ID().Get_IntValue();
			animator.Do_SetIdle();
			emoji.Do_HideEmoji();
			Do_CheckExclemationStatus();
		}

		public bool Get_IsOutside(out HorseArea_Outside area)
		{
			area = currentOutsideArea;
			return currentOutsideArea != null;
		}

		public bool Get_IsInside(out HorseArea_Stable area)
		{
			area = stableArea;
			// Reports inside whenever no paddock is set, and hands out stableArea even if that is
			// null.
			return currentOutsideArea == null;
		}

		public bool Get_Stable(out Instance_Stable stable)
		{
			// Returns true in every case and needs stableArea to be set.
			stable = stableArea.Stable;
			return true;
		}

		public bool Get_Owner(out CustomerData owner)
		{
			// Stablemate horses have no customer owner, so no lookup is made.
			if (horseData.Type == HorseType.Stablemate)
			{
				owner = null;
				return false;
			}
			return CustomerManager.Instance.Get_HorseOwner(horseData.Get_ID(), out owner);
		}

		public void Do_SelfDestruct()
		{
			if (stableArea != null)
			{
				stableArea.Do_RemoveHorse(this);
				if (stableArea.Stable != null)
				{
					stableArea.Stable.ExcIcon.Do_RemoveSubIcon(exclemationIcon);
				}
			}

			// The horse leaves its stable area and paddock and its data is marked destroyed before
			// the GameObject is destroyed.
			horseData.Do_MarkInstanceDestroyed();
			currentOutsideArea?.Do_RemoveHorse(this);
			Destroy(gameObject);
		}

		public void Do_SetStableArea(HorseArea_Stable stableArea, bool informArea)
		{
			if (this.stableArea != null)
			{
				// When moving boxes, the old stable is told first, the old area drops the horse
				// and the icon leaves the old stable.
				this.stableArea.Stable.On_HorseWasRemoved(Get_ID());
				this.stableArea.Do_RemoveHorse(this);
				this.stableArea.Stable.ExcIcon.Do_RemoveSubIcon(exclemationIcon);
			}
			this.stableArea = stableArea;
			stableArea.Stable.ExcIcon.Do_AddSubIcon(exclemationIcon);
			// HorsePlacer passes false because it calls area.Do_PlaceHorse itself with the
			// indicator position.
			if(!informArea) return;
			stableArea.Do_PlaceHorse(this, transform.position);
		}
		
		public void Do_MarkAsOutside()
		{
			horseData.Do_OutsideCare();
		}

		public void Do_BringInside()
		{
			currentOutsideArea?.Do_RemoveHorse(this);
			currentOutsideArea = null;
			stableArea.Do_SnapHorse();
			stableArea.Stable.ExcIcon.Do_AddSubIcon(exclemationIcon);
			animator.Do_SetIdle();
		}
		
		public void Do_BringToField(Transform anchor)
		{
			// Assigning parent keeps the world pose, so the local position and rotation are zeroed
			// to snap onto the anchor.
			transform.parent = anchor;
			transform.localPosition = Vector3.zero;
			transform.localEulerAngles = Vector3.zero;
		}

		public void Do_StartRiding()
		{
			foreach (var gear in ridingGear)
			{
				gear.SetActive(true);
			}

			animator.Do_StartWalking();
		}
		
		public void Do_StopRiding()
		{
			foreach (var gear in ridingGear)
			{
				gear.SetActive(false);
			}
			animator.Do_SetIdle();
		}

		public Transform Get_RiderAnchor() => riderAnchor;

		#region Outside Methods

		public void Do_RemoveOutside()
		{
			if (Get_IsInside(out var outsideArea)) return;
			currentOutsideArea?.Do_RemoveHorse(this);
			currentOutsideArea = null;
			// Leaving a paddock reattaches the icon to the stable's icon.
			stableArea.Stable.ExcIcon.Do_AddSubIcon(exclemationIcon);
		}

		public void Do_PlaceOutside(HorseArea_Outside area)
		{
			// Clearing the previous paddock first means a null area leaves the horse counted as
			// indoors.
			Do_RemoveOutside();

			if (area == null) return;

			currentOutsideArea = area;
			stableArea.Stable.ExcIcon.Do_RemoveSubIcon(exclemationIcon);
		}

		#endregion

		public void Do_SetInteractable(bool isInteractable)
		{
			colliderObject.Do_SetEnabled(isInteractable);
		}

		public ScreenshotOption Get_ScreenshotOption()
		{
			GridBuilding stable = null;

			if(Get_IsInside(out var stableArea))
			{
				// Indoors, the screenshot targets the stable's GridBuilding, with a random integer
				// from 0 to 3 as the extra argument.
				stable = stableArea.GetComponentInParent<Instance_Stable>().GetComponentInChildren<GridBuilding>();
			}

			return new ScreenshotOption(ScreenshotOption.PhotoType.LookAtPoint, stable, transform.position,
				Random.Range(0, 4), 0.9f);
		}

		#region Care Methods

		public void Do_CheckExclemationStatus()
		{
			var state = horseData.Get_ExclemationState();
			exclemationIcon.Do_SetExclemationState(state);
		}

		public void Do_PayDailyRent()
		{
			// The stable's daily box rent is charged to this horse's data.
			int rent = stableArea.Stable.BoxDailyRent;
			horseData.Do_PayRent(rent);
		}

		#endregion

		public void Do_DisableCollider(ref ActionTokenGroup tokenGroup)
		{
			if(colliderObject == null) return;
			colliderObject.disableTokenKeeper.Do_AddToken(ref tokenGroup);
		}

		#region ITouchable

		public void Input_OnPressed()
		{
			HorseContextMenu.Instance.Do_ShowContextMenu(this);
		}

		public void Input_OnStartTouch(Vector3 worldPosition) { }

		public void Input_OnHolding() { }

		public void Input_OnEndTouch() { }
		
		#endregion

		public static void Do_DisableColliders(ref ActionTokenGroup tokenGroup)
		{
			// The group is created when missing so callers may pass null. Every tracked horse then
			// adds a token to the same group so they can be returned together.
			if (tokenGroup == null)
			{
				tokenGroup = new ActionTokenGroup();
			}

			foreach (var horse in _instanceList)
			{
				horse.Do_DisableCollider(ref tokenGroup);
			}
		}
	}
}
