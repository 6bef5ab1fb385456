/*
 * Shows a sprite over a horse, picked from its happiness or given by index; it scales in, stays
 * for three seconds, then hides. The single coroutine field holds whichever step is running, so
 * each new show or hide stops it first. Every frame the sprite follows its anchor and turns to
 * face the camera.
 */
using UnityEngine;
using NaughtyAttributes;
using System;

namespace SELTAVEL
{
	public class HorseEmoji : MonoBehaviour
	{
        private const float showTime = 3f;

		/// <summary>
		/// Upper bounds per sprite index: the first bound above happiness picks the sprite, so 0.5
		/// gives index 3. Happiness of 1.1 or more is only logged.
		/// </summary>
		private static readonly float[] emojiRanges = new float[] { 0.1f, 0.2f, 0.35f, 0.55f, 0.7f, 0.85f, 1.1f };
        private static readonly Vector3 positionOffset = Vector3.zero;

		[SerializeField] private Instance_Horse horse;
        [SerializeField] private Transform positionAnchor;
        [SerializeField] private FaceTheCamera faceTheCamera;
		[SerializeField] private SpriteRenderer emojiRenderer;
        [SerializeField] private Sprite[] emojiSprites;

        private Coroutine coroutine;

        [Button("Test", EButtonEnableMode.Always)]
		private void test_PlayRandomEmoji()
        {
			Do_ShowEmoji(UnityEngine.Random.Range(0, emojiSprites.Length));
		}

		public void Do_ShowEmoji()
		{
			float happiness = horse.Get_HorseData().Get_Happiness().PercentageValue;
			for(int i = 0; i < emojiRanges.Length; i++)
				if(happiness < emojiRanges[i])
				{
					Do_ShowEmoji(i);
					return;
				}
			Debug.LogError(happiness);
		}
        public void Do_ShowEmoji(int emoji)
        {
            if(emoji < 0 || emoji >= emojiSprites.Length)
            {
                Debug.LogError(emoji);
                return;
            }

            if(coroutine != null)
                    StopCoroutine(coroutine);

            emojiRenderer.sprite = emojiSprites[emoji];
            transform.localScale = Vector3.one;
            gameObject.SetActive(true);
            // When the scale-in ends, its callback replaces the stored coroutine with the delayed
            // hide, so a later call stops the right one.
            coroutine = StartCoroutine(MiriNor.Coroutines.ScaleSpawn(transform, () => 
            {
                coroutine = StartCoroutine(MiriNor.Coroutines.InvokeAction(showTime, Do_HideEmoji));
            }));
        }
        public void Do_HideEmoji()
        {
            if(coroutine != null)
                StopCoroutine(coroutine);
            gameObject.SetActive(false);
        }

        private void Update()
        {
            transform.position = positionAnchor.position + positionOffset;
            faceTheCamera.Do_FaceCamera();
        }
    }
}
