using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>
    /// Small dot representing a ronde; the fill color represents its state and an optional
    /// outline can be shown.
    /// </summary>
    public class RondeDotView : MonoBehaviour
    {
        [SerializeField]
        [Required]
        private Image dotImage;

        [SerializeField]
        private Image outlineImage;

        /// <summary>
        /// (Re)initialises the dot: a fill color and whether the outline is shown.
        /// </summary>
        public void Do_Setup(Color color, bool showOutline)
        {
            dotImage.color = color;
            // The outline is optional; without it, only the fill color is applied.
            if (outlineImage == null)
            {
                return;
            }
            outlineImage.enabled = showOutline;
            // The outline color always comes from the palette, whatever color the caller passes.
            outlineImage.color = LessonPalette.RondeWhiteBorder;
        }
    }
}
