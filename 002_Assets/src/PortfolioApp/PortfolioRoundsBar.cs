/*
 * Keeps a row of numbered round buttons, with at most one selected. After every add or clear it
 * re-lays the row. If the row fits at its natural width, the remainder element fills the leftover
 * space; otherwise the row is stretched to the full width, the buttons share it equally and the
 * remainder collapses.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    public class PortfolioRoundsBar : MonoBehaviour
    {
        [SerializeField] private PortfolioRoundsBarButton roundButtonPrefab;
        [SerializeField] private RectTransform fullWidth;
        [SerializeField] private SimpleHorizontalLayoutGroup layout;
        [SerializeField] private RectTransform remainder;

        private List<PortfolioRoundsBarButton> roundButtons = new List<PortfolioRoundsBarButton>();
        private PortfolioRoundsBarButton selectedButton;


        public void ClearAllButtons()
        {
            foreach (var button in roundButtons)
            {
                // The button is deactivated first because Destroy only takes effect later in the
                // frame, while the layout is rebuilt below before then.
                button.gameObject.SetActive(false);
                Destroy(button.gameObject);
            }

            roundButtons.Clear();
            selectedButton = null;
            do_BuildLayout();
        }

        public void SetSelected(int index)
        {
            if (index < 0 || index >= roundButtons.Count)
            {
                Debug.LogWarning($"{nameof(SetSelected)}: {index} is out of range in {nameof(PortfolioRoundsBar)}");
                return;
            }
            
            // An out-of-range index leaves the selection untouched. Otherwise the previous button
            // is deselected before the new one is selected, so reselecting the same index just
            // replays its selection.
            selectedButton?.SetSelected(false);
            selectedButton = roundButtons[index];
            selectedButton.SetSelected(true);
        }

        public void AddRoundButton(Action onClick, Color? color = null)
        {
            var button = Instantiate(roundButtonPrefab, layout.RectTransform);
            if (color != null)
            {
                roundButtonPrefab.defaultColor = (Color)color;
                button.defaultColor = (Color)color;
            }
            else
            {
                button.defaultColor = new Color(0.35f, 0.24f, 0.46f, 1f);
            }
            button.Initialize(onClick);
            button.gameObject.name = $"Round_Item_{roundButtons.Count}";
            
            // The label uses the count before adding, so the first button reads Ronde 0.
            button.SetIndexText(roundButtons.Count);

            roundButtons.Add(button);

            do_BuildLayout();
        }

        private void do_BuildLayout()
        {
            // Determine if the remainder is visible or not
            layout.widthSetting = SimpleOneDimensionalLayout.SizeSetting.Auto;
            // Auto width is tried first on every call, so a row that was stretched earlier can
            // shrink back after buttons are cleared.
            layout.BuildLayout();

            var difference = fullWidth.rect.width - layout.RectTransform.rect.width;
            if (roundButtons.Count != 0) {
                // Example: a full width of 800, a natural row of 600 and spacing of 10 leave 190
                // for the remainder. A row of 900 gives -110 and switches to equal shares.
                difference -= layout.spacing;
            }
            
            // Yes, it is, so keep the same layout settings
            if (difference >= 0)
            {
                remainder.sizeDelta = new Vector2(difference, remainder.sizeDelta.y);
                return;
            }
                        
            // No, its not, so we set the size of the layout equal to the fullwidth size and make the buttons size fixed
            layout.widthSetting = SimpleOneDimensionalLayout.SizeSetting.LayoutSizeDividedByNumberOfChildren;
            layout.RectTransform.sizeDelta = new Vector2(fullWidth.rect.width, layout.RectTransform.sizeDelta.y);
            layout.BuildLayout();
            
            remainder.sizeDelta = new Vector2(0, remainder.sizeDelta.y);
        }
    }
}
