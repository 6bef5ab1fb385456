/*
 * A popup showing two texts beside a chart point. Do_ShowLabel fills the texts, resizes the box to
 * fit, moves it to the given transform's world position and shows it, and pressing its button
 * hides it again.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class GraphChart_Label : MonoBehaviour
    {
        [SerializeField] private RectTransform positionRectT;
        [SerializeField] private RectTransform sizeRectT;
        [SerializeField] private TextMeshProUGUI horizontalValueText;
        [SerializeField] private TextMeshProUGUI verticalValueText;
        [SerializeField] private MH_Button button;

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        public void Do_ShowLabel(string horizontalValue, string verticalValue, Transform position)
        {
            Do_SetLabel(horizontalValue, verticalValue);
            // position.position is a world position, and converting it to Vector2 drops its z.
            Do_SetPosition(position.position);

            gameObject.SetActive(true);
        }

        public void Do_SetLabel(string horizontalValue, string verticalValue)
        {
            horizontalValueText.text = horizontalValue;
            verticalValueText.text = verticalValue;

            // The texts are set first so preferredWidth reflects them; the box takes the wider
            // text plus 20 units and keeps its height.
            sizeRectT.sizeDelta = new Vector2(
                Mathf.Max(horizontalValueText.preferredWidth, verticalValueText.preferredWidth) + 20f, 
                sizeRectT.sizeDelta.y);
        }

        public void Do_SetPosition(Vector2 position)
        {
            positionRectT.position = position;
        }

        private void on_ButtonPressed()
        {
            gameObject.SetActive(false);
        }
    }
}
