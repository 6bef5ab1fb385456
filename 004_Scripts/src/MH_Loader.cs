/*
 * Plays a looping loading animation: a coroutine shows each configured frame for one timed round,
 * filling and emptying the bar while the sprite pops in, bounces and shrinks away, with its shadow
 * following. At the start of each cycle the round order is reshuffled. Do_InteruptRoutine only
 * sets a request, which is checked when a round ends; the object is then deactivated and the
 * callback runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
 public class MH_Loader : MonoBehaviour
 {
  private const float fullRoundTime = 1f;

  [SerializeField] private float speedMultiplier = 1f;
  [SerializeField] private Image bigBar;
  [SerializeField] private Image spriteImage;
  [SerializeField] private Image spriteShadowImage;
  [SerializeField] private RectTransform spriteImageRectT;
  [SerializeField] private RectTransform spriteShadowImageRectT;
  [SerializeField] private Frame[] frames;

  private bool interuptRoutineFlag = false;
  private Action onInterupted = null;
  
  private Coroutine routine;
  
  /// <summary>
  /// Restarting on every enable makes the animation begin from a fresh state each time the object
  /// is shown.
  /// </summary>
  private void OnEnable()
  {
   if (routine != null)
   {
    StopCoroutine(routine);
   }
   
   routine = StartCoroutine(Routine());
  }

  public void Do_InteruptRoutine(Action onInterupted)
  {
   this.interuptRoutineFlag = true;
   this.onInterupted = onInterupted;
  }

  private IEnumerator Routine()
  {
   // Clearing the flag here discards an interrupt request left over from before the object was
   // last disabled.
   interuptRoutineFlag = false;
   spriteImageRectT.localScale = new Vector3(0f, 1f, 1f);
   spriteImageRectT.anchoredPosition = Vector2.zero;
   
   int roundCount = frames.Length;
   int[] order = new int[roundCount];

   for (int i = 0; i < roundCount; i++)
   {
    order[i] = i;
   }
   
   int previousLastRound = -1;
   Vector2 position = new Vector2();
   while (true)
   {
    if ((frames == null) || (frames.Length == 0))
    {
     yield break;
    }
    
    if (frames.Length > 1)
    {
     FrankRandom.Do_ShuffleArray(ref order);

     // Swaps the first and last entries when the new cycle would open with the frame that ended
     // the previous one, so no frame plays twice in a row.
     if (order[0] == previousLastRound)
     {
      previousLastRound = order[0];
      order[0] = order[order.Length - 1];
      order[order.Length - 1] = previousLastRound;
     }

     previousLastRound = order[order.Length - 1];
    }
    
    for (int i = 0; i < roundCount; i++)
    {
     int index = order[i];
     float timer = 0f;
     
     bigBar.color = frames[index].color;
     spriteImage.sprite = frames[index].sprite;
     spriteShadowImage.sprite = frames[index].shadow;
     spriteShadowImage.gameObject.SetActive(frames[index].shadow != null);
     spriteImageRectT.pivot = frames[index].pivot;
     spriteShadowImageRectT.pivot = frames[index].pivot;
     float baseScale = frames[index].scale;

     while (timer < fullRoundTime)
     {
      float normalizedTime = timer / fullRoundTime;
      // Rises from 0 to 1 over the first half and falls back over the second: both 0.25 and 0.75
      // give 0.5.
      float normalizedTimeHalf = normalizedTime < 0.5f ? normalizedTime * 2 : 1f - (normalizedTime - 0.5f) * 2;

      bigBar.fillClockwise = normalizedTime < 0.5f;
      bigBar.fillAmount = normalizedTimeHalf;
      
      float horizontalScale = normalizedTime < 0.25f ? Mathf.Lerp(0f, 1f, FrankMath.easeOutCubic(normalizedTime / 0.25f)) :
         normalizedTime > 0.75f ? Mathf.Lerp(1f, 0f, FrankMath.easeInCubic((normalizedTime - 0.75f) / 0.25f)) : 1f;
      
      float verticalScale = normalizedTime < 0.15f ? Mathf.Lerp(0.8f, 1f, FrankMath.easeInOutCubic(normalizedTime / 0.15f)) :
         normalizedTime > 0.7f ? Mathf.Lerp(1f, 0.8f, FrankMath.easeInOutCubic((normalizedTime - 0.7f) / 0.3f)) : 1f;
      
      spriteImageRectT.localScale = new Vector3(verticalScale * horizontalScale * baseScale, verticalScale * baseScale, 1);
      spriteShadowImageRectT.localScale = spriteImageRectT.localScale;

      // The sprite rises from -10 to 15 during the first 30% of the round and falls back over the
      // remaining 70%; the shadow moves half as far.
      position.y = normalizedTime < 0.3f ? Mathf.Lerp(-10, 15f, FrankMath.easeOutCubic(normalizedTime / 0.3f)) : Mathf.Lerp(15, -10f, FrankMath.easeInCubic((normalizedTime - 0.3f) / 0.7f));
      spriteImageRectT.anchoredPosition = position;
      spriteShadowImageRectT.anchoredPosition = position * 0.5f;
      
      // A round lasts fullRoundTime divided by speedMultiplier seconds of game time; a multiplier
      // of 2 gives half a second.
      timer += Time.deltaTime * speedMultiplier;
      yield return null;
     }
     
     if (interuptRoutineFlag)
     {
      gameObject.SetActive(false);
      onInterupted?.Invoke();
     }
    }
   }
  }
  
  [Serializable] private struct Frame
  {
   public Color color;
   public Sprite sprite;
   public Sprite shadow;
   public Vector2 pivot;
   public float scale;
  }
 }
}
