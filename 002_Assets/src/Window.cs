using MiriNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELTAVEL{
	// ########################################## INSTANCE
	public abstract class Window : MonoBehaviour, IPointerDownHandler, IPointerUpHandler{
		#region VARIABLES
		private const float doubleClickProtectionTime = 0.3f;
		private const float closeButtonProtectionTime = 0.5f;

		private const float animateDistance = 50;

		[Header("Window")]
		[SerializeField] private string prefabKey = null;
		[SerializeField] private RectTransform thisFullRect = null;
		[SerializeField] private RectTransform windowRect = null;
		
		[SerializeField] private CanvasGroup canvasGroup = null;
		[SerializeField] private RaycastBlocker raycastBlocker = null;
		[SerializeField] private MH_Button closeButton = null;

		private ActionToken raycastBlockerToken;

		private float enableTime;
		private bool isClosing, destroyAfterHide;
		
		private bool isPointerDown;
		#endregion

		#region UNITY_CALLS
		protected virtual void Awake(){
			closeButton.onInteracted.AddListener(on_CloseButton);
		}

		protected virtual void OnEnable(){
			enableTime = Time.time;
		}
		#endregion

		#region DO_CALLS
		public string Get_PrefabKey(){
			return prefabKey;
		}

		public virtual async void Do_ShowWindow(bool delay, bool animateFromUp){
			isClosing = false;
			gameObject.SetActive(true);
			
			Do_DoubleClickProtection();
			do_BlockRaycasts();
			
			canvasGroup.alpha = 0;
			if (delay) await Awaitable.WaitForSecondsAsync(0.4f);

			await Awaitables.Do_RoutineBlocksLerp(0.4f, EaseType.InOut, CalculateType.Scaled, null, new Vector2RoutineBlock(v2 => windowRect.anchoredPosition = v2, new Vector2(windowRect.anchoredPosition.x, animateFromUp ? animateDistance : -animateDistance), new Vector2(windowRect.anchoredPosition.x, 0)), new FloatRoutineBlock(f => canvasGroup.alpha = f, 0, 1));
			do_UnblockRaycasts();
		}

		public async void Do_HideWindow(bool goUp, bool destroyAfterHide){
			if (!this.destroyAfterHide){
				this.destroyAfterHide = destroyAfterHide;
			}

			if (isClosing){
				return;
			}

			isClosing = true;
			do_BlockRaycasts();

			await Awaitables.Do_RoutineBlocksLerp(0.4f, EaseType.Out, CalculateType.Scaled, null, new Vector2RoutineBlock(v2 => windowRect.anchoredPosition = v2, windowRect.anchoredPosition, new Vector2(windowRect.anchoredPosition.x, goUp ? animateDistance : -animateDistance)), new FloatRoutineBlock(f => canvasGroup.alpha = f, canvasGroup.alpha, 0));

			if (this.destroyAfterHide){
				Do_Destroy();
			}
		}

		public void Do_DoubleClickProtection(){
			raycastBlocker.Do_Block(doubleClickProtectionTime);
		}

		public virtual void Do_Destroy(){
			Destroy(gameObject);
		}
		#endregion

		#region ROUTINES
		#endregion

		#region GET_SET_CALLS
		#endregion

		#region UTILS
		protected virtual void do_Close(){
			Singleton<WindowManager>.Instance.Do_CloseWindow(this);
		}

		protected virtual void do_BlockRaycasts(){
			raycastBlocker.blockTokens.Do_RefreshToken(ref raycastBlockerToken);
		}

		protected virtual void do_UnblockRaycasts(){
			ActionToken.Do_Return(ref raycastBlockerToken);
		}
		#endregion

		#region INPUT_CALLS
		protected virtual void on_CloseButton(){
			on_Close();
		}

		protected virtual bool on_Close(){
			if (Time.time - enableTime < closeButtonProtectionTime) { return false; }

			do_Close();

			return true;
		}
		#endregion
		#region EVENT_CALLS
		public void OnPointerDown(PointerEventData eventData){
			if (Time.time - enableTime < closeButtonProtectionTime) { return; }

			if (RectTransformUtility.RectangleContainsScreenPoint(windowRect, eventData.position)) return;
			
			isPointerDown = true;
		}

		public void OnPointerUp(PointerEventData eventData){
			if (!isPointerDown) { return; }
			
			if (RectTransformUtility.RectangleContainsScreenPoint(windowRect, eventData.position)) return;
			
			on_CloseButton();
		}
		#endregion
	}
	
	#region DELEGATES
	#endregion

	#region DEBUG
	#if UNITY_EDITOR
	#endif
	#endregion
}
