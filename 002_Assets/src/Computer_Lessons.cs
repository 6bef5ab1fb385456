/*
 * Each time the screen opens, it downloads a single lesson-flow image from a fixed remote address,
 * keeps the viewer hidden and non-interactive until the texture arrives, then fades it in.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
	public class Computer_Lessons : Computer_Screen
	{
		private const string imageUrl = "https://downloads.example/stable-success/LessonFlow.png";
		#region INSPECTOR FIELDS
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private ImageViewer imageViewer;
		#endregion
		#region SCREEN METHODS
		protected override void on_BeforeShow()
		{
			base.on_BeforeShow();
			do_DownloadImage();
		}
		#endregion
		#region METHODS
		private async void do_DownloadImage()
		{
			imageViewer.Do_SetInputEnabled(false);
			imageViewer.Do_SetTexture(null);
			canvasGroup.alpha = 0f;
			Texture2D result = await Awaitables.Do_DownloadTexture(imageUrl);
			// The download can finish after the screen was closed or destroyed; then the texture
			// is dropped and the viewer stays hidden.
			if (gameObject == null || !gameObject.activeInHierarchy) return;
			imageViewer.Do_SetTexture(result);
			imageViewer.Do_SetInputEnabled(true);
			// Fades from the current alpha, 0 here, up to 1 over 0.2.
			StartCoroutine(Coroutines.FloatLerp(f =>
			{
				canvasGroup.alpha = f;
			}, canvasGroup.alpha, 1f, 0.2f));
		}
		#endregion
	}
}
