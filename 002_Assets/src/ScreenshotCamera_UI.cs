/*
 * Runs the interactive screenshot flow. Showing the panel pauses time through a token and sizes
 * the preview to the requested aspect. Capturing takes a shot and animates a preview in. Accept or
 * close then hides the panel, returns the pause token and passes the texture, or null, to the
 * stored callback. The settings from the show call stay in fields until capture uses them.
 */
using MiriNor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class ScreenshotCamera_UI : Singleton<ScreenshotCamera_UI>
	{
		[SerializeField] private GameObject baseObject;
		[SerializeField] private MH_Button takeScreenshotButton, closeButton, acceptButton;
		
		[SerializeField] private GameObject previewBase;
		[SerializeField] private RawImage previewImage;
		[SerializeField] private RectTransform previewImageRectT, previewImageParentRectT, previewRectT;
		[SerializeField] private CanvasGroup previewCanvasGroup;

		private Action<Texture2D> onScreenshotted;
		private Vector2Int screenshotSize;
		private int maxResolution;
		private bool includeUI;
		private ActionToken freezeTimeToken;
		private Texture2D screenshotTexture;
		private Coroutine previewRoutine;

		protected override void Awake()
		{
			base.Awake();
			
			takeScreenshotButton.onInteracted.AddListener(on_TakeScreenshot);
			acceptButton.onInteracted.AddListener(on_AcceptButton);
			closeButton.onInteracted.AddListener(on_CloseButton);

			// Starts hidden and appears only through Do_ShowScreenshotCamera.
			gameObject.SetActive(false);
		}
		
		public void Do_ShowScreenshotCamera(Action<Texture2D> onScreenshotted, Vector2Int screenshotSize, int maxResolution, bool includeUI)
		{
			this.onScreenshotted = onScreenshotted;
			this.screenshotSize = screenshotSize;
			this.maxResolution = maxResolution;
			this.includeUI = includeUI;
			
			Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref freezeTimeToken);
			float ratio = (float) screenshotSize.x / screenshotSize.y;

			// The preview keeps its height and takes a matching width: a 1920x1080 shot with a
			// 300-high preview gives about 533 wide.
			float x = previewImageRectT.rect.height * ratio;
			
			previewImageRectT.sizeDelta = new Vector2(x, previewImageRectT.sizeDelta.y);

			// The parent frame is the preview size plus a margin of 32 across and 64 down.
			Vector2 pivot = previewImageRectT.rect.size;
			pivot.x += 32f;
			pivot.y += 64f;
			
			previewImageParentRectT.sizeDelta = pivot;
			
			gameObject.SetActive(true);
			previewBase.SetActive(false);

			// Accept stays disabled until a screenshot has been taken.
			acceptButton.Do_SetInputEnabled(false);
		}

		private void on_TakeScreenshot()
		{
			// Capture runs synchronously between these calls, so the base panel is absent from the
			// shot even when UI is included.
			baseObject.SetActive(false);
			screenshotTexture = Singleton<ScreenshotCamera>.Instance.Do_TakeScreenshot(screenshotSize, maxResolution, includeUI);
			previewImage.texture = screenshotTexture;
			previewBase.SetActive(true);
			baseObject.SetActive(true);
			
			acceptButton.Do_SetInputEnabled(true);

			// Any running preview animation is stopped first, so repeated captures don't both
			// drive alpha, position and scale.
			if (previewRoutine != null) StopCoroutine(previewRoutine);
			previewRoutine = StartCoroutine(Coroutines.RoutineBlocksLerp(0.5f, EaseType.BackOut, CalculateType.Custom, null,
				new FloatRoutineBlock((f) => previewCanvasGroup.alpha = f, 0f, 1f),
				new Vector2RoutineBlock((v2) => previewRectT.anchoredPosition = v2, new Vector2(0f, -50f), new Vector2(0f, 0f)),
				new Vector3RoutineBlock((v3) => previewRectT.localScale = v3, new Vector3(0.9f, 0.9f, 1f), new Vector3(1f, 1f, 1f))));
		}

		private void on_AcceptButton()
		{
			// Without a screenshot, accept falls back to closing, so the callback gets null.
			if (screenshotTexture == null)
			{
				on_CloseButton();
				return;
			}

			previewImage.texture = null;
			gameObject.SetActive(false);
			onScreenshotted?.Invoke(screenshotTexture);
			ActionToken.Do_Return(ref freezeTimeToken);
		}

		private void on_CloseButton()
		{
			previewImage.texture = null;
			gameObject.SetActive(false);
			onScreenshotted?.Invoke(null);
			ActionToken.Do_Return(ref freezeTimeToken);
		}
	}
}
