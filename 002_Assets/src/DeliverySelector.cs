/*
 * Lets the player choose storage buildings to receive a delivery of toDeliver units of one
 * StorageType. Do_StartSelector rejects None or zero, then shows the UI, disables character
 * colliders, pauses time, hijacks input on every building, and colors each building's grid area. A
 * click goes through on_StorageSelected into do_Deliver. do_Deliver fills the storage, and then
 * either lowers the remaining amount and keeps the selector open, or closes it and calls
 * onCompleted. Cancelling asks for confirmation before closing and calling onCanceled. Do_CloseUI
 * returns all tokens and hijacks but invokes no callback itself.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class DeliverySelector : SpecialUI<DeliverySelector>
    {
        [SerializeField]
        MH_Interactable cancelButton;
        [SerializeField]
        LocalizationText messageText;

        List<HijackObject> hijackObjects = new List<HijackObject>();

        ActionTokenGroup disableCharacterCollidersToken = new ActionTokenGroup();
        ActionToken stopTimeToken;

        Action onCompleted;
        Action onCanceled;
        /// <summary>
        /// Amount still to place. It shrinks with each partial delivery and is shown in the
        /// message.
        /// </summary>
        int toDeliver;
        StorageType storageType;

        protected override void Awake()
        {
            base.Awake();
            cancelButton.onInteracted.AddListener(on_CancelButton);
            gameObject.SetActive(false);
        }

        public void Do_StartSelector(int toDeliver, StorageType storageType, Action onCompleted, Action onCanceled)
        {
            // Both early returns leave the UI closed and call neither callback.
            if(storageType == StorageType.None)
            {
                return;
            }

            if(toDeliver == 0)
            {
                return;
            }

            this.toDeliver = toDeliver;
            this.storageType = storageType;
            this.onCompleted = onCompleted;
            this.onCanceled = onCanceled;
            do_StartSelector();
        }

        /// <summary>
        /// Releases everything do_StartSelector acquired. Callers invoke onCompleted or onCanceled
        /// afterwards themselves.
        /// </summary>
        public override void Do_CloseUI()
        {
            gameObject.SetActive(false);
            disableCharacterCollidersToken.Do_Return();
            ActionToken.Do_Return(ref stopTimeToken);

            GridManager.Instance.Do_HideGrid();

            foreach (HijackObject hijackObj in hijackObjects)
            {
                hijackObj.tokenGroup.Do_Return();
            }
            hijackObjects.Clear();
        }

        void do_StartSelector()
        {        
            gameObject.SetActive(true);

            CharacterModel.Do_DisableColliders(ref disableCharacterCollidersToken);
            TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref stopTimeToken);
        
            do_SetMessageText();

            // Green marks storages that are empty or already hold storageType. Orange marks
            // storages holding a non-zero amount of another type. Red marks every other building.
            List<GridArea> greenAreas = new List<GridArea>();
            List<GridArea> redAreas = new List<GridArea>();
            List<GridArea> orangeAreas = new List<GridArea>();

            IEnumerable<GridArea> areaEnumerator;
            HijackObject hijackObj;
            foreach (Instance_Building building in BuildingManager.Instance.Get_Instances())
            {
                areaEnumerator = building.Movement.Get_GridAreas();
                // Since C# 5, each foreach iteration gets its own `building`, so each lambda
                // targets its own building.
                hijackObj = new HijackObject(() => { on_StorageSelected(building); });
                hijackObjects.Add(hijackObj);
                building.Do_HijackInput(hijackObj.tokenGroup);

                // Every building is hijacked before classification, so clicks on red and orange
                // buildings still reach on_StorageSelected.
                if (building is not Instance_Storage storage)
                {
                    redAreas.AddRange(areaEnumerator);
                    continue;
                }

                if (storage.StoredAmount != 0 && storage.StoredType != storageType)
                {
                    orangeAreas.AddRange(areaEnumerator);
                    continue;
                }

                greenAreas.AddRange(areaEnumerator);
            }

            GridManager.Instance.Do_ShowGrid();
            GridManager.Instance.Do_ShowGridSquares(GridSquare.SquareState.Green, greenAreas.ToArray());
            GridManager.Instance.Do_ShowGridSquares(GridSquare.SquareState.Red, redAreas.ToArray());
            GridManager.Instance.Do_ShowGridSquares(GridSquare.SquareState.Orange, orangeAreas.ToArray());
        }

        void do_SetMessageText()
        {
            // Any type other than Straw uses the Hay key. The remaining amount fills the message's
            // argument.
            string key = storageType == StorageType.Straw ? "[SUI_DELIVERYSELECT_STRAW]" : "[SUI_DELIVERYSELECT_HAY]";
            messageText.Do_SetText(new LocString("Localization_SpecialUI", key, toDeliver.ToString()));
        }
        void do_Deliver(Instance_Storage storage)
        {
            // The storage switches to the delivered type before it is filled.
            if (storage.StoredType != storageType)
            {
                storage.Do_ChangeStorageType(storageType);
            }

            // If capacity is short, the storage is filled and the selector stays open. For
            // example, with CapacityLeft 30 and toDeliver 50, toDeliver drops to 20 before
            // Do_AddResource runs, so the subtraction uses the capacity read before this fill.
            // Equal capacity falls through to the completing branch.
            if (storage.CapacityLeft < toDeliver)
            {
                toDeliver -= storage.CapacityLeft;
                storage.Do_AddResource(storage.CapacityLeft);
                do_SetMessageText();
                return;
            }

            storage.Do_AddResource(toDeliver);
            toDeliver = 0;
            // The UI closes before onCompleted, so the callback runs with time, input and
            // colliders already released.
            Do_CloseUI();
            onCompleted?.Invoke();
        }

        void on_CancelButton()
        {
            // Here the test is for Hay, so every other type gets the straw cancel text. The
            // selector closes only if the popup is confirmed.
            string key = storageType == StorageType.Hay ? "[SUI_DELIVERYSELECT_CANCEL_HAY]" : "[SUI_DELIVERYSELECT_CANCEL_STRAW]";
            Window_Popup.Show(new LocString("Localization_SpecialUI", key), () =>
            {
                Do_CloseUI();
                onCanceled?.Invoke();
            }, null, false);
        }

        void on_StorageSelected(Instance_Building building)
        {
            if (building is not Instance_Storage storage)
            {
                // Selecting a non-storage building only shows an error, and the selector stays
                // open.
                Window_Popup.Show(new LocString("Localization_SpecialUI", "[SUI_DELIVERYSELECT_ERROR_BUILDING]"), false);
                return;
            }
            if (storage.StoredAmount != 0 && storage.StoredType != storageType)
            {
                // Orange storages need confirmation. Confirming delivers, which switches the
                // storage to storageType in do_Deliver.
                string storedTypeKey = storage.StoredType == StorageType.Hay ? "[SUI_DELIVERYSELECT_ERROR_STOREDTYPE_HAY]" : "[SUI_DELIVERYSELECT_ERROR_STOREDTYPE_STRAW]";
                Window_Popup.Show(new LocString("Localization_SpecialUI", storedTypeKey), () =>
                {
                    do_Deliver(storage);
                }, null, false);
                return;
            }

            do_Deliver(storage);
        }
    }
}
