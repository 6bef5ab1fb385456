/*
 * Shows resource amounts on the HUD, animates their changes, and lets callers hide every HUD
 * through tokens. GameHud gives each tracked HUD a token in the caller's group and hides its own
 * object while disabled. ResourceDisplay stores the current amount and shows it as money or as a
 * plain number. It raises onResourceUpdated, plays a bump or a looping warning pulse, and spawns a
 * ResourcePopup for each change. The popup rises and fades in, can have its amount changed while
 * rising, then fades out and destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiriNor;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SELTAVEL
{
	public class GameHud : TrackInstances<GameHud>
	{
		public ActionTokenKeeper disableTokenKeeper { get; private set; }

		private void Awake()
		{
			disableTokenKeeper = new ActionTokenKeeper(on_DisableHud);
		}
		
		/// <summary>
		/// Returns true; a disabled HUD deactivates its own GameObject in on_DisableHud but must
		/// still be reached by Do_DisableHUD.
		/// </summary>
		protected override bool trackDisabledInstances => true;

		private void on_DisableHud(bool disable)
		{
			gameObject.SetActive(!disable);
		}
		
		/// <summary>
		/// Creates the group if the caller passed null, and returns any tokens it already holds
		/// before adding one fresh token per HUD, so reusing a group never stacks disable requests.
		/// Calling Do_Return on the group gives the tokens back.
		/// </summary>
		public static void Do_DisableHUD(ref ActionTokenGroup tokenGroup)
		{
			if (tokenGroup == null) tokenGroup = new ActionTokenGroup();
			tokenGroup.Do_Return();

			foreach (GameHud hud in _instanceList)
			{
				ActionToken token = null;
				hud.disableTokenKeeper.Do_RefreshToken(ref token);
				tokenGroup.Do_AddToken(token);
			}
		}
	}

	public class MoneyPopup : MonoBehaviour
	{
		
	}

	public class MoneyUI : Singleton<MoneyUI>
	{
		
	}

	public class ResourceDisplay : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI amountText;
		[SerializeField] private RectTransform textRectT;
		[SerializeField] private RectTransform iconRectT;
		[SerializeField] private ResourcePopup popupPrefab;
		[SerializeField] private Transform popupParent;

		[SerializeField] private bool isDisplayingMoney;

		public UnityEvent<int> onResourceUpdated = new UnityEvent<int>();
		
		public ActionTokenKeeper showResourceTokens { get; private set; }

		/// <summary>
		/// Warning state set by Do_WarningCheck: warningRoutine is the endless pulse, and
		/// warningToken is held in showResourceTokens while the warning lasts.
		/// </summary>
		private bool isGivingWarning;
		private Coroutine warningRoutine;
		private ActionToken warningToken;

		private Coroutine bumpRoutine;
		
		private int amount;
		private Action onUpdateLayout;

		private ResourcePopup popup;
		
		private void Awake()
		{
			showResourceTokens = new ActionTokenKeeper(do_ShowResource);
			// The object starts active only when the keeper already reports tokens; after that,
			// do_ShowResource follows the keeper's state.
			gameObject.SetActive(showResourceTokens.Get_HasTokens());
		}

		private void OnDestroy()
		{
			if (bumpRoutine != null) Coroutines.StopCoroutine(bumpRoutine);
		}

		/// <summary>
		/// Sets the amount and text with no event, flash, popup or bump, and stores the callback
		/// do_ShowResource runs after showing or hiding.
		/// </summary>
		public void Do_SetDisplay(int amount, Action onUpdateLayout)
		{
			this.amount = amount;
			amountText.text = isDisplayingMoney ? FinanceManager.Do_FormatMoney(amount) : amount.ToString();
			this.onUpdateLayout = onUpdateLayout;
		}

		public void Do_WarningCheck(int warningFreePoint)
		{
			// Example: amount 40 with warningFreePoint 100 starts the warning, and a later check
			// at 100 or more ends it. Checks that find the same state return early, so the pulse
			// is not restarted.
			bool warning = amount < warningFreePoint;
			if (isGivingWarning == warning) return;

			if (warning)
			{
				isGivingWarning = true;
				showResourceTokens.Do_RefreshToken(ref warningToken);
				do_AnimateWarning();
				return;
			}

			// Ending the warning stops the pulse, resets the scale and colour it left behind, then
			// returns the display token.
			if (warningRoutine != null) StopCoroutine(warningRoutine);
			isGivingWarning = false;
			textRectT.localScale = Vector3.one;
			iconRectT.localScale = Vector3.one;
			amountText.color = Color.white;
			ActionToken.Do_Return(ref warningToken);
		}

		public void Do_UpdateResourceCheck(int amount, bool animate = true)
		{
			// Unchanged amounts are skipped here; Do_UpdateResource has no such guard and treats a
			// change of 0 as an increase.
			if (this.amount == amount) return;
			Do_UpdateResource(amount, animate);
		}
		
		public void Do_UpdateResource(int amount, bool animate)
		{
			// change is taken before amount is overwritten; e.g. going from 120 to 90 gives -30,
			// which plays a red shrink bump.
			int change = amount - this.amount;
			bool increased = change >= 0;

			this.amount = amount;
			amountText.text = isDisplayingMoney ? FinanceManager.Do_FormatMoney(amount) : amount.ToString();
			onResourceUpdated?.Invoke(amount);
			Do_FlashResource();

			if (bumpRoutine != null) Coroutines.StopCoroutine(bumpRoutine);
			if (animate) Do_PlayChangePopup(change);
			// While the warning runs, its pulse owns the text scale and colour, so neither bump
			// nor reset is applied; the popup above still plays.
			if (isGivingWarning) return;
			
			if (animate)
			{
				do_AnimateBump(increased);
				return;
			}
			
			textRectT.localScale = Vector3.one;
			iconRectT.localScale = Vector3.one;
			amountText.color = Color.white;
		}

		public void Do_FlashResource()
		{
			ActionToken showToken = null;
			showResourceTokens.Do_RefreshToken(ref showToken);
			// Each call takes its own token and returns it after 5 seconds, so overlapping flashes
			// each hold the display for their own span.
			Coroutines.PlayCoroutine(Coroutines.InvokeAction(5f, showToken.Do_Return));
		}
		
		/// <summary>
		/// A change that arrives while a popup is still rising is added to it: +50 then -20 shows
		/// +30. popup is cleared once the 2-second rise completes, and the fade-out runs on its
		/// own, so later changes spawn a new popup.
		/// </summary>
		public async void Do_PlayChangePopup(int change)
		{
			if (popup != null)
			{
				popup.Do_ModifyAmount(change);
				return;
			}
			
			popup = Instantiate(popupPrefab, popupParent);
			await popup.Do_PlayPopup(change);
			popup = null;
		}

		protected virtual void do_ShowResource(bool show)
		{
			gameObject.SetActive(show);
			onUpdateLayout?.Invoke();
		}
		
		private void do_AnimateBump(bool increased)
		{
			Vector3 scale = Vector3.one;
			// Increases grow to 1.1 and tint green, decreases shrink to 0.9 and tint red; z stays
			// 1.
			float i = increased ? 1.1f : 0.9f;
			Vector3 bumpScale = new Vector3(i, i, 1f);

			Color color = Color.white;
			Color bumpColor = increased ? Color.green : Color.red;
			
			bumpRoutine = Coroutines.PlayCoroutine(Coroutines.Lerp(l =>
			{
				// Over one second of linear input, the first half eases towards the bump and the
				// second half eases back; e.g. l = 0.75 applies easeInOutCubic(0.5) on the return.
				if (l < 0.5f)
				{
					l = FrankMath.easeInOutCubic(l * 2f);
					textRectT.localScale = Vector3.Lerp(scale, bumpScale, l);
					iconRectT.localScale = textRectT.localScale;
					amountText.color = Color.Lerp(color, bumpColor, l);
					return;
				}

				l = FrankMath.easeInOutCubic((l - 0.5f) * 2f);
				textRectT.localScale = Vector3.Lerp(bumpScale, scale, l);
				iconRectT.localScale = textRectT.localScale;
				amountText.color = Color.Lerp(bumpColor, color, l);
			}, 1f, EaseType.Linear));
		}

		private void do_AnimateWarning()
		{
			Vector3 scale;
			Vector3 minScale = Vector3.one;
			Vector3 maxScale = new Vector3(1.2f, 1.2f, 1f);
			Color color;
			Color minColor = Color.white;
			Color maxColor = Color.red;

			warningRoutine = StartCoroutine(get_Warning());
			return;

			IEnumerator get_Warning()
			{
				while (true)
				{
					// BounceCount is used directly as the lerp factor each frame, so the text's
					// scale and red tint follow it; the icon is not scaled. The loop only ends
					// when Do_WarningCheck stops it.
					scale = Vector3.Lerp(minScale, maxScale, RhythmManager.BounceCount);
					color = Color.Lerp(minColor, maxColor, RhythmManager.BounceCount);
					textRectT.localScale = scale;
					amountText.color = color;

					yield return null;
				}
			}
		}
	}
	
	public class ResourcePopup : MonoBehaviour
	{
		[SerializeField] private RectTransform thisRectT;
		[SerializeField] private float additionalWidth;
		[SerializeField] private TextMeshProUGUI amountText;
		[SerializeField] private CanvasGroup canvasGroup;

		[SerializeField] private bool isDisplayingMoney;

		private int amount;
		
		public async Awaitable Do_PlayPopup(int amount)
		{
			this.amount = amount;
			do_SetText(amount);
			
			Vector2 startPoint = new Vector2(0f, -200f);
			Vector2 pausePoint = new Vector2(0f, -50f);
			await Awaitables.Do_Lerp(l =>
			{
				thisRectT.anchoredPosition = Vector2.Lerp(startPoint, pausePoint, l);
				canvasGroup.alpha = l;
			}, 2f, easeType: EaseType.easeOut);
			
			// The fade-out is started but not awaited, so Do_PlayPopup completes while the popup
			// is still fading away.
			do_MoveAway();
		}

		public void Do_ModifyAmount(int change)
		{
			amount += change;
			do_SetText(amount);
		}
		
		private void do_SetText(int amount)
		{
			string text;
			if (isDisplayingMoney)
			{
				text = FinanceManager.Do_FormatMoney(amount);
			}
			else
			{
				text = amount.ToString();
			}

			// Only positive amounts get a plus sign and the green tag; zero and negative amounts
			// are shown as formatted.
			if (amount > 0) text = $"<color=green>+{text}</color>";
			amountText.text = text;
			// The width is recomputed on each text change as the preferred text width plus
			// additionalWidth, and the height is kept.
			thisRectT.sizeDelta = new Vector2(amountText.preferredWidth + additionalWidth, thisRectT.sizeDelta.y);
		}

		private async void do_MoveAway()
		{
			Vector2 pausePoint = new Vector2(0f, -50f);
			Vector2 endPoint = new Vector2(0f, -30f);
			await Awaitables.Do_Lerp(l =>
			{
				thisRectT.anchoredPosition = Vector2.Lerp(pausePoint, endPoint, l);
				canvasGroup.alpha = 1f - l;
			}, 0.15f, easeType: EaseType.easeIn);
			
			Destroy(gameObject);
		}
	}
}
