/*
 * Sets the sibling Image's sprite from a RoundedCorners_Info asset, chosen by which of the four
 * corners should be rounded, and switches the Image to sliced display. Changing a corner flag in
 * the inspector, calling Do_SetSprite, or using the Fix Sprite button all reapply the sprite
 * through Do_FixSprite.
 */
using UnityEngine;
using NaughtyAttributes;

namespace MiriNor
{
	[RequireComponent(typeof(UnityEngine.UI.Image))]
	public class RoundedCornersImage : MonoBehaviour
	{
		[HideInInspector][SerializeField] private RoundedCorners_Info info;
		[Space]
		[OnValueChanged("Do_FixSprite")]
		[SerializeField] private bool roundedTopLeft = true;
        [OnValueChanged("Do_FixSprite")]
        [SerializeField] private bool roundedTopRight = true;
        [OnValueChanged("Do_FixSprite")]
        [SerializeField] private bool roundedBottomLeft = true;
        [OnValueChanged("Do_FixSprite")]
        [SerializeField] private bool roundedBottomRight = true;

		public void Do_SetSprite(bool roundedTopLeft, bool roundedTopRight, bool roundedBottomLeft, bool roundedBottomRight)
		{
			this.roundedTopLeft = roundedTopLeft;
            this.roundedTopRight = roundedTopRight;
            this.roundedBottomLeft = roundedBottomLeft;
			this.roundedBottomRight = roundedBottomRight;
			
            Do_FixSprite();
        }

        [ContextMenu("Fix Sprite")]
		[Button("Fix Sprite")]
		public void Do_FixSprite()
		{
			var image = GetComponent<UnityEngine.UI.Image>();
			image.sprite = info.Get_Sprite(roundedTopLeft, roundedTopRight, roundedBottomLeft, roundedBottomRight);
			// Sliced mode with fillCenter keeps the corner areas at their own size while the
			// middle stretches to the Image's rect.
			image.type = UnityEngine.UI.Image.Type.Sliced;
			image.fillCenter = true;
		}
    }
}
