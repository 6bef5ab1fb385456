/*
 * A UI button for one tile type with a price per tile, which runs an owner-supplied callback when
 * pressed. The price text is written once in Start. The lock state is read from UnlockManager on
 * each enable, so the button picks up new unlocks whenever its panel is shown again.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class GridTileButton : MonoBehaviour
    {
        [SerializeField] private MH_Button button;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private GameObject lockObject;

        [SerializeField] private int tileType;
        [SerializeField] private int costPerTile;

        [SerializeField] private Color isSelectedColor;
        [SerializeField] private Color defaultColor;

        [SerializeField] private UnlockType unlockType;

        public int TileType {
            get {
                return tileType;
            }
        }
        public int CostPerTile {
            get {
                return costPerTile;
            }
        }

        private Action onButtonPressed;

        private void Awake() {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        private void Start() {
            costText.text = FinanceManager.Do_FormatMoney(costPerTile, true);
        }

        private void OnEnable() {
            bool isUnlocked = Singleton<UnlockManager>.Instance.Get_HasUnlock(unlockType);
            button.Do_SetInputEnabled(isUnlocked);
            // The lock marker is shown exactly when the unlock is missing, matching the disabled
            // input.
            lockObject.SetActive(isUnlocked == false);
        }

        public void Do_SetButton(Action onButtonPressed) {
            this.onButtonPressed = onButtonPressed;
        }
        public void Do_SetSelected(bool isSelected) {
            // Selection changes only the button's default colour, not its input state.
            button.Do_SetDefaultColor(isSelected ? isSelectedColor : defaultColor);
        }

        private void on_ButtonPressed() {
            onButtonPressed?.Invoke();
        }
    }
}
