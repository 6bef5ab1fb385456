/*
 * Shows a character's portrait and name beside a speech panel, types out dialogue text one page at
 * a time, and offers player response buttons that branch into the next dialogue. Do_PlayDialogue
 * stores the dialogue and callbacks, takes an input-block token and, if asked, a time-pause token,
 * and prepares the text. It then animates the avatar and panel in before revealing words. The
 * continue button either finishes the current reveal, turns the page, shows responses, or hides
 * the view and fires onComplete. Show and hide share one coroutine list, so a new transition
 * cancels the previous one, and isShowing keeps repeated show or hide calls from re-running.
 */
namespace SELTAVEL
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using MiriNor;
	using NaughtyAttributes;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class AvatarSpeech : Singleton<AvatarSpeech>, IEndOfDay
	{
		[SerializeField] private RawImage          avatarImage;
		[SerializeField] private TextMeshProUGUI   speechText;
		[SerializeField] private TextMeshProUGUI   nameText;
		[SerializeField] private RectTransform avatarHidePos;
		[SerializeField] private RectTransform avatarShowPos;
		[SerializeField] private RectTransform avatarAnimateRectT;
		[SerializeField] private RectTransform panelHidePos;
		[SerializeField] private RectTransform panelShowPos;
		[SerializeField] private RectTransform panelAnimateRectT;
		[Space]
		[SerializeField] private MH_Button continueButton;
		[SerializeField] private GameObject continueButtonNextObject;
		[SerializeField] private GameObject continueButtonFinishedObject;
		[SerializeField] private MH_Button[] responseButtons;

		/// <summary>
		/// Held from Do_PlayDialogue until do_HideSpeech hands them back; passed by ref so the
		/// token helpers can set or clear these fields.
		/// </summary>
		private ActionToken blockInputToken;
		private ActionToken freezeTimeToken;

		private Dialogue dialogue;
		private Action   onComplete;
		private Action<DialogueOption> responseCallback;

		/// <summary>
		/// 1-based page shown by speechText; routine_RevealWords reads pageInfo at currentPage - 1.
		/// </summary>
		private int  currentPage;
		private bool isShowing;


		/// <summary>
		/// True while routine_RevealWords is typing the page; on_ContinueButton uses it to choose
		/// between skipping the reveal and moving on.
		/// </summary>
		private bool isRevealingWords;
		private Coroutine revealWordsRoutine;
		
		/// <summary>
		/// Holds every show and hide coroutine, including those started later inside the delayed
		/// callbacks, so do_StopAnimations can cancel a transition midway.
		/// </summary>
		private List<Coroutine> animations = new();

		protected override void Awake()
		{
			base.Awake();
			continueButton.onInteracted.AddListener(on_ContinueButton);
			for (int i = 0; i < responseButtons.Length; i++)
			{
				// Copy of the loop index so each listener keeps its own button index instead of
				// sharing the loop variable, which would end at responseButtons.Length.
				int ii = i;
				responseButtons[i].onInteracted.AddListener(() => on_ResponseButtonPressed(ii));
			}
		}

		private void Start()
		{
			// Starts inactive; do_ShowSpeech reactivates it and the end of the hide animation
			// deactivates it again.
			gameObject.SetActive(false);

			// Snap avatar and panel to their hidden poses so the first show animates in from
			// there.
			avatarAnimateRectT.anchoredPosition = avatarHidePos.anchoredPosition;
			avatarAnimateRectT.localScale = avatarHidePos.localScale;

			panelAnimateRectT.anchoredPosition = panelHidePos.anchoredPosition;
			panelAnimateRectT.localScale = panelHidePos.localScale;
		}

		/// <summary>
		/// Clears the text and both continue indicators and stops any reveal, without hiding the
		/// view or handing back tokens.
		/// </summary>
		public void Do_SetEmptySpeech()
		{
			if (revealWordsRoutine != null)
				StopCoroutine(revealWordsRoutine);

			isRevealingWords = false;
			speechText.text = string.Empty;
			continueButtonNextObject.SetActive(false);
			continueButtonFinishedObject.SetActive(false);
		}

		/// <summary>
		/// Pulls portrait and name from the character; here freezeTime defaults to true, while the
		/// other overload requires it.
		/// </summary>
		public void Do_PlayDialogue(CharacterInstance character, Dialogue dialogue, Action onComplete = null, bool freezeTime = true, Action<DialogueOption> responseCallback=null)
		{
			Do_PlayDialogue(character.CharacterModel.CharacterPortrait, character.CharacterIdentity.CharacterName, dialogue, onComplete, freezeTime, responseCallback);
		}

		public void Do_PlayDialogue(Texture2D characterPortrait, string characterName, Dialogue dialogue, Action onComplete, bool freezeTime, Action<DialogueOption> responseCallback=null)
		{
			this.dialogue  = dialogue;
			this.onComplete = onComplete;
			this.responseCallback = responseCallback;
			
			if (freezeTime)
			{
				Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref freezeTimeToken);
			}

			// Input is blocked for every dialogue; time is paused only when freezeTime is set.
			Singleton<InputManager>.Instance.disableInput.Do_RefreshToken(ref blockInputToken);

			// Stop a reveal left over from an earlier dialogue so it cannot keep raising
			// maxVisibleCharacters on the new text.
			if (revealWordsRoutine != null)
				StopCoroutine(revealWordsRoutine);

			avatarImage.texture = characterPortrait;
			nameText.text = characterName;

			do_PrepareDialogue();
			
			// If the view is already showing, do_ShowSpeech calls do_RevealWords at once;
			// otherwise the call is handed to the panel's scale animation.
			do_ShowSpeech(do_RevealWords);
		}

		/// <summary>
		/// NaughtyAttributes exposes this as an inspector button.
		/// </summary>
		[Button("Hide")]
		public void Do_HideSpeech()
		{
			do_HideSpeech();
		}

		public void On_EndOfDay(int day)
		{
			do_HideSpeech();
		}

		/// <summary>
		/// Loads the current dialogue on page 1 with nothing visible, lays it out so the page
		/// counts are valid, sets the continue indicators and hides every response button.
		/// </summary>
		private void do_PrepareDialogue()
		{
			string text = dialogue.Get_DialogueText();
			
			isRevealingWords = false;
            currentPage = 1;
			speechText.text = text;
			speechText.pageToDisplay = currentPage;
			speechText.maxVisibleCharacters = 0;
			// Builds textInfo now; the pageInfo and pageCount read later come from this layout.
			speechText.ForceMeshUpdate();
			
			int pageCount = speechText.GetTextInfo(text).pageCount;
			// Example: with 3 pages, page 1 shows the Next indicator; text that fits one page
			// shows the Finished indicator at once.
			continueButtonNextObject.SetActive(currentPage < pageCount);
			continueButtonFinishedObject.SetActive(currentPage == pageCount);
			
			panelAnimateRectT.gameObject.SetActive(true);
			foreach (var button in responseButtons)
			{
				button.gameObject.SetActive(false);
			}
		}

		private void do_RevealWords()
		{
			if (revealWordsRoutine != null)
				StopCoroutine(revealWordsRoutine);

			revealWordsRoutine = StartCoroutine(routine_RevealWords());
		}

		/// <summary>
		/// Turns on one button per player response, in order, and hides the rest; responses beyond
		/// the number of buttons get no button.
		/// </summary>
		private void do_ShowResponseButtons()
		{
			for (int i = 0; i < responseButtons.Length; i++)
			{
				if (i >= dialogue.playerResponses.Count)
				{
					responseButtons[i].gameObject.SetActive(false);
				}
				else
				{
					responseButtons[i].gameObject.SetActive(true);
					responseButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = dialogue.playerResponses[i].buttonText.Get_String();
				}
			}
		}

		/// <summary>
		/// Moves the conversation to the chosen option's reply and restarts the text on page 1
		/// without replaying the show animation.
		/// </summary>
		private void on_ResponseButtonPressed(int index)
		{
			var option = dialogue.playerResponses[index];
			dialogue = option.characterResponse;
			
			// Runs after dialogue is already set to the reply, but before that reply's text is
			// laid out.
			responseCallback?.Invoke(option);
			
			do_PrepareDialogue();
			do_RevealWords();
		}

		/// <summary>
		/// During a reveal the press shows the whole page; otherwise it turns the page, or on the
		/// last page shows responses or, if there are none, hides the view and completes.
		/// </summary>
		private void on_ContinueButton()
		{
			if (isRevealingWords)
			{
				if (revealWordsRoutine != null)
					StopCoroutine(revealWordsRoutine);

				isRevealingWords = false;
				// Int32.MaxValue lifts the limit so the rest of the page appears at once.
				speechText.maxVisibleCharacters = Int32.MaxValue;

				// The stopped coroutine never reaches its own last-page check, so responses must
				// be shown here.
				if (currentPage >= speechText.textInfo.pageCount)
					do_ShowResponseButtons();
			}
			else
			{
				int pageCount = speechText.textInfo.pageCount;

				if (currentPage < pageCount)
				{
					currentPage++;
					speechText.pageToDisplay = currentPage;
					continueButtonNextObject.SetActive(currentPage < pageCount);
					continueButtonFinishedObject.SetActive(currentPage == pageCount);
					do_RevealWords();
				}
				else
				{
					if (dialogue.playerResponses.Count == 0)
					{
						Do_HideSpeech();
						// onComplete is cleared before invoking, so a callback that starts a new
						// dialogue keeps its own onComplete, and the old one cannot fire twice.
						var temp = onComplete;
						onComplete = null;
						temp?.Invoke();
					}
					else
					{
						do_ShowResponseButtons();
					}
				}
			}
		}

		private void do_StopAnimations()
		{
			for (int i = 0; i < animations.Count; i++)
			{
				if (animations[i] != null)
					StopCoroutine(animations[i]);
			}
			animations.Clear();
		}

		/// <summary>
		/// Avatar moves and scales in over 0.5s; 0.2s in, the panel starts a 0.4s move and scale,
		/// and onComplete is handed to that scale lerp, which ends about 0.6s after the start.
		/// </summary>
		private void do_ShowSpeech(Action onComplete)
		{
			// Already visible: skip the animation and run the callback at once, so a dialogue
			// started while showing goes straight to revealing.
			if (isShowing)
			{
				onComplete?.Invoke();
				return;
			}

			isShowing = true;

			gameObject.SetActive(true);

			do_StopAnimations();
			
			// Animate in the avatar
			animations.Add(StartCoroutine(Coroutines.AnchoredPositionLerp(avatarAnimateRectT, avatarShowPos.anchoredPosition, 0.5f, EaseType.EaseOutBack)));
			animations.Add(StartCoroutine(Coroutines.LocalScaleLerp(avatarAnimateRectT, avatarShowPos.localScale, 0.5f, EaseType.EaseOutBack)));

			// When the avatar is at the desired location, show the speech box
			animations.Add(StartCoroutine(Coroutines.InvokeAction(0.2f, () =>
			{
				// Added from inside the delayed action, so a hide started later also stops these.
				animations.Add(StartCoroutine(Coroutines.AnchoredPositionLerp(panelAnimateRectT, panelShowPos.anchoredPosition, 0.4f, EaseType.EaseOutBack, CalculateType.Linear)));
				animations.Add(StartCoroutine(Coroutines.LocalScaleLerp(panelAnimateRectT, panelShowPos.localScale, 0.4f, EaseType.EaseOutBack, onComplete)));
			})));
		}

		/// <summary>
		/// Does not call onComplete. Hands the tokens back at once so input and time resume before
		/// the panel slides out over 0.4s; from 0.2s the avatar leaves over 0.6s and the object is
		/// deactivated.
		/// </summary>
		private void do_HideSpeech()
		{
			if (!isShowing)
				return;

			isShowing = false;
			
			ActionToken.Do_Return(ref freezeTimeToken);
			ActionToken.Do_Return(ref blockInputToken);
			
			do_StopAnimations();
			
			// Animate out the dialogue
			animations.Add(StartCoroutine(Coroutines.AnchoredPositionLerp(panelAnimateRectT, panelHidePos.anchoredPosition, 0.4f, EaseType.EaseInBack)));
			animations.Add(StartCoroutine(Coroutines.LocalScaleLerp(panelAnimateRectT, panelHidePos.localScale, 0.4f, EaseType.EaseInBack)));

			// Once the dialogue panel is hidden, hide the avatar
			animations.Add(StartCoroutine(Coroutines.InvokeAction(0.2f, () =>
			{
				animations.Add(StartCoroutine(Coroutines.AnchoredPositionLerp(avatarAnimateRectT, avatarHidePos.anchoredPosition, 0.6f, EaseType.EaseInBack)));
				animations.Add(StartCoroutine(Coroutines.LocalScaleLerp(avatarAnimateRectT, avatarHidePos.localScale, 0.6f, EaseType.EaseInBack, () => gameObject.SetActive(false))));
			})));
		}

		#region Coroutines

		/// <summary>
		/// Computes an absolute Time.time deadline for each character on the current page, then
		/// shows characters one by one, waiting frames until each deadline passes.
		/// </summary>
		private IEnumerator routine_RevealWords()
        {
	        isRevealingWords = true;
		    speechText.maxVisibleCharacters = 0;

		    var pageInfo = speechText.textInfo.pageInfo[currentPage - 1];
		    var characterInfo = speechText.textInfo.characterInfo;
		    int startIndex = pageInfo.firstCharacterIndex;
		    int endIndex = pageInfo.lastCharacterIndex + 1;

		    // Example: page "Hi, you." started at T gives H T+0.03, i T+0.06, comma T+0.36, then
		    // 0.03 per letter and the full stop at T+0.98, so each pause comes after its
		    // punctuation.
		    float[] waitTimes = new float[endIndex - startIndex];
		    float time = Time.time;

		    for (int i = 0; i < waitTimes.Length; i++)
		    {
			    switch (characterInfo[startIndex + i].character)
			    {
				    case ',':
				    case ';':
					    time += .3f;
					    break;
				    case '.':
				    case ':':
					    time += .5f;
					    break;
				    case '!':
				    case '?':
					    time += .7f;
					    break;
				    default:
					    time += 0.03f;
					    break;
			    }

			    waitTimes[i] = time;
		    }

		    for (int i = 0; i < waitTimes.Length; i++)
		    {
			    // maxVisibleCharacters counts from the start of the whole text, so startIndex
			    // covers the earlier pages.
			    speechText.maxVisibleCharacters = startIndex + i + 1;
			    // When a frame overshoots several deadlines, the loop skips the yield and shows
			    // those characters in the same frame.
			    while (Time.time < waitTimes[i])
					yield return null;
		    }

		    isRevealingWords = false;
		    
		    // On the last page, responses appear as soon as typing ends.
		    if (currentPage >= speechText.textInfo.pageCount)
			    do_ShowResponseButtons();
	    }
		#endregion
	}
}
