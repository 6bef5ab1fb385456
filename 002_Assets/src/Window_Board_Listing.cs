/*
 * Shows one horse for sale on the board with its avatar, name, productivity and multiplied price,
 * and passes the horse's ID to a callback when its button is pressed.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Board_Listing : MonoBehaviour
    {
        [SerializeField] private Image avatarImage;
        [SerializeField] private Sprite[] horseAvatars;
        [SerializeField] private RectTransform avatarFrameRectT;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI productivityText;
        [SerializeField] private TextMeshProUGUI moneyText;
        [SerializeField] private MH_Button selectButton;

        private ID dataID;
        private Action<ID> onSelect;

        private void Awake()
        {
            selectButton.onInteracted.AddListener(on_SelectButton);
        }

        public void Do_SetHorseListing(HorseData_Available horse, float horseCostMultiplier, Action<ID> onSelect)
        {
            this.onSelect = onSelect;
            dataID = horse.Get_ID();
            nameText.text = horse.Name;
            // Variant indexes horseAvatars directly, so it must be less than the array's length.
            avatarImage.sprite = horseAvatars[horse.Variant];
            productivityText.text = horse.BaseProductivity.ToString();
            // Uses the same rounding as Window_Board, so the listed price matches the one in the
            // confirmation popup.
            moneyText.text = Mathf.RoundToInt((horse.Price * horseCostMultiplier)).ToString();

            // Tilts the avatar frame by a random angle between -5 and 5 degrees each time the
            // listing is set.
            avatarFrameRectT.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-5f, 5f));
        }

        private void on_SelectButton()
        {
            // Does nothing until Do_SetHorseListing has supplied a callback.
            onSelect?.Invoke(dataID);
        }
    }
}
