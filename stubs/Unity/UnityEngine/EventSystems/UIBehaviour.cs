// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour (base of the UI components) and the raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		/// <summary> A UI element coming alive sees its root canvas already fitted to the screen. </summary>
		protected virtual void OnEnable()
		{
			Canvas canvas = GetComponentInParent<Canvas>();
			if (canvas != null)
				canvas.rootCanvas.Do_FitToScreen();
		}

		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive() => isActiveAndEnabled;

		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnBeforeTransformParentChanged() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnDidApplyAnimationProperties() { }
		protected virtual void OnCanvasGroupChanged() { }
		protected virtual void OnCanvasHierarchyChanged() { }

		public bool IsDestroyed() => this == null;
	}

	/// <summary> Finds what a pointer is over. Enabled raycasters are listed for EventSystem.RaycastAll. </summary>
	public abstract class BaseRaycaster : UIBehaviour
	{
		private static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();
		internal static List<BaseRaycaster> GetRaycasters()
		{
			raycasters.RemoveAll(r => r == null);
			return raycasters;
		}

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		public virtual int sortOrderPriority => int.MinValue;
		public virtual int renderOrderPriority => int.MinValue;
		public virtual BaseRaycaster rootRaycaster => this;

		public virtual bool IsRaycasterActive() => this != null && isActiveAndEnabled;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!raycasters.Contains(this))
				raycasters.Add(this);
		}

		protected override void OnDisable()
		{
			raycasters.Remove(this);
			base.OnDisable();
		}

		public override string ToString() => $"Name: {gameObject}\neventCamera: {eventCamera}\nsortOrderPriority: {sortOrderPriority}\nrenderOrderPriority: {renderOrderPriority}";
	}
}
