/*
 * A purchasable piece of land that, while offered for sale, shows its price and reports presses to
 * a callback. Awake registers the plane with its TouchableEvents and hides the selectable base.
 * Do_MakeSelectable activates the plane, writes the discounted price and stores the callback that
 * a press invokes. It can be unlocked only once every required neighbour is unlocked.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;

namespace SELTAVEL {
    public class GridSubPlane : MonoBehaviour, ITouchable {
        public bool IsUnlocked {
            get {
                return isUnlocked;
            }
        }

        [SerializeField] private GridAreaTransform gridAreaTransform;
        [SerializeField] private GridSubPlane[] requiredConnections;
        [SerializeField] private GameObject selectableBase;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private TouchableEvents selectableInput;

        [SerializeField] private int cost;
        [SerializeField] private bool isUnlocked;

        private ActionTokenKeeper makeSelectableKeeper;
        private Action<GridSubPlane> onSelected;

        private void Awake() {
            makeSelectableKeeper = new ActionTokenKeeper(on_MakeSelectable);

            selectableInput.Do_AddListeningForInterface(this);
            Do_HideSelectable();
        }

        public int Get_Cost() {
            int cost = this.cost;

            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Discount_Land)) {
                // The land discount buff takes 20% off, rounded: 125 becomes 100 and 113 becomes
                // 90 (from 90.4).
                cost = Mathf.RoundToInt(cost * 0.8f);
            }
            return cost;
        }
        public int Get_OriginalCost() {
            return cost;
        }
        public bool Get_CanBeUnlocked() {
            // With no required connections the loop doesn't run, and the plane can always be
            // unlocked.
            foreach (GridSubPlane requiredConnection in requiredConnections) {
                if (requiredConnection.isUnlocked == false) {
                    return false;
                }
            }
            return true;
        }
        public GridArea Get_GridArea() {
            return gridAreaTransform.Get_GridArea();
        }
        public void Do_SetUnlockedState(bool isUnlocked) {
            this.isUnlocked = isUnlocked;
            // Locked planes are deactivated; Do_MakeSelectable reactivates them so they can be
            // offered for sale.
            gameObject.SetActive(isUnlocked);
        }
        public void Do_MakeSelectable(Action<GridSubPlane> onSelected) {
            gameObject.SetActive(true);

            // The text uses Get_Cost, so any discount shows in the displayed price.
            priceText.text = FinanceManager.Do_FormatMoney(Get_Cost(), true);

            this.onSelected = onSelected;
            on_MakeSelectable(true);
        }
        public void Do_HideSelectable() {
            on_MakeSelectable(false);
        }
        private void on_MakeSelectable(bool makeSelectable) {
            selectableBase.SetActive(makeSelectable);
        }


        public void Input_OnStartTouch(Vector3 worldPosition) {
            
        }
        public void Input_OnHolding() {
            
        }
        public void Input_OnEndTouch() {
            
        }
        public void Input_OnPressed() {
            // Only a full press matters here; nothing happens until Do_MakeSelectable has stored a
            // callback.
            onSelected?.Invoke(this);
        }
    }
}
