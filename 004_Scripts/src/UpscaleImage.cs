using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
	// Automatically stretches an UI image with fluid aspect ratio so it fits inside a target bounds without changing aspect ratio
	// To be used mostly in background instances
	// Use this script for the background image (!)
	public class UpscaleImage : MonoBehaviour
	{
		[SerializeField]
		protected bool upscaleOnAwake = false;

		// Moves the layout of this object to match "upscaleTo". Usually the same as your canvas bounds
		[SerializeField]
		protected RectTransform upscaleTo = null;

		// The expected regular size of the image before upscale
		private Vector2 regularSize;

		public Image ThisImage { get; private set; }

		// Upscale multiplier, gives information on how much the image has been resized
		public float UpscaleMultiplier { get; private set; } = 1f;

		protected virtual void Awake()
		{
			ThisImage = GetComponent<Image>();

			if (ThisImage != null && ThisImage.sprite != null)
			{
				// Without a sprite, regularSize stays zero until it is set, and Upscale then
				// collapses the image to zero size.
				regularSize = ThisImage.sprite.rect.size;
			}

			// Initial upscale if upscale on Awake is true
			if (upscaleOnAwake)
			{
				Upscale();
			}
		}

		// Handles Raw Images as well
		public void SetTexture(Texture2D texture, bool upscale = true)
		{
			RawImage rawImage = GetComponent<RawImage>();

			// The texture is applied only when a RawImage is present; otherwise the size is
			// cleared and an upscale shrinks it to zero.
			if (rawImage != null && texture != null)
			{
				rawImage.texture = texture;
				regularSize = new Vector2(texture.width, texture.height);
			}
			else
			{
				regularSize = Vector2.zero;
			}

			if (upscale)
			{
				Upscale();
			}
		}

		public void SetSprite(Sprite sprite, bool upscale = true)
		{
			// Fetched again so the method also works before Awake has run.
			ThisImage = GetComponent<Image>();

			if (ThisImage != null && sprite != null)
			{
				ThisImage.sprite = sprite;
				regularSize = sprite.rect.size;
			}
			else
			{
				regularSize = Vector2.zero;
			}

			if (upscale)
			{
				Upscale();
			}
		}

		public void SetSprite(Sprite sprite, RectTransform upscaleTo)
		{
			this.upscaleTo = upscaleTo;
			SetSprite(sprite);
		}

		// Called from editor, important to normalize the size (it's easier to also add the button attribute)
		[Button("Upscale")]
		public void Upscale()
		{
			if (regularSize == Vector2.zero)
			{
				UpscaleMultiplier = 0;
			}
			else if (upscaleTo == null)
			{
				UpscaleMultiplier = 1;
			}
			else
			{
				// Max makes the image cover the bounds, overflowing on one axis. For example,
				// 1000x1000 into 1920x1080 gives max(1.92, 1.08) = 1.92, so 1920x1920.
				UpscaleMultiplier = Mathf.Max(upscaleTo.rect.width / regularSize.x, upscaleTo.rect.height / regularSize.y);
			}

			(transform as RectTransform).sizeDelta = regularSize * UpscaleMultiplier;
		}

		// Upscales to different size
		public void Upscale(RectTransform upscaleTo)
		{
			this.upscaleTo = upscaleTo;
			Upscale();
		}
	}
}
