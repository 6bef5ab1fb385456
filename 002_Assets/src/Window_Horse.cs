/*
 * Shows one stabled horse: its name, stable date and care status, plus either pension details
 * (owner and box rent) or personal details (productivity and sell price). It also offers camera,
 * cancel-contract, sell and place actions. Do_SetWindow stores the horse that every button handler
 * later reads. Cancel and sell check the horse type again and confirm through a popup before
 * asking the customer or horse manager to act, then close this window.
 */
using MiriNor;
using System;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Horse : Window
    {
        [Header("Horse")]
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private LocalizationText stabledSinceText;
        [SerializeField] private TextMeshProUGUI ownerName;
        [SerializeField] private LocalizationText dentistTimeText;
        [SerializeField] private LocalizationText dewormingTimeText;
        [SerializeField] private LocalizationText hoofsmithTimeText;

        [SerializeField] private GameObject pensionInfo;
        [SerializeField] private GameObject personalInfo;
        [SerializeField] private SimpleLayout infoLayout;

        [SerializeField] private TextMeshProUGUI pensionRentText;
        [SerializeField] private TextMeshProUGUI personalProductivityText;

        [SerializeField] private MH_Interactable cameraButton;
        [SerializeField] private MH_Interactable cancelContractButton;
        [SerializeField] private MH_Interactable sellHorseButton;
        [SerializeField] private TextMeshProUGUI sellAmountText;
        [SerializeField] private MH_Interactable placeHorseButton;

        // ================================================================================================================

        private Instance_Horse horse;

        protected override void Awake()
        {
            base.Awake();
            cameraButton.onInteracted.AddListener(on_CameraButton);
            cancelContractButton.onInteracted.AddListener(on_CancelContractButton);
            sellHorseButton.onInteracted.AddListener(on_SellHorseButton);
            placeHorseButton.onInteracted.AddListener(on_PlaceHorse);
        }

        public void Do_SetWindow(Instance_Horse horse)
        {
            this.horse = horse;
            HorseData_Stabled data = horse.Get_HorseData();
            nameText.text = data.Name;
            stabledSinceText.Do_SetText(new GameDate(data.StabledSinceDay).Get_Text());

            do_SetCareTime(dentistTimeText, HorseCareType.Dentist);
            do_SetCareTime(dewormingTimeText, HorseCareType.Deworming);
            do_SetCareTime(hoofsmithTimeText, HorseCareType.HoofSmith);

            // Horse types other than Pension and Personal leave both info panels as they were.
            if (data.Type == HorseType.Pension)
            {
                do_SetPensionInfo(data);
            }
            else if (data.Type == HorseType.Personal)
            {
                do_SetPersonalInfo();
            }

            // The cancel button depends only on the pension unlock, not on the horse type;
            // on_CancelContractButton rejects non-pension horses.
            cancelContractButton.Do_SetInputEnabled(UnlockManager.Instance.Get_HasUnlock(UnlockType.Customers_Pension));
        }

        // ================================================================================================================

        private void do_SetPensionInfo(HorseData_Stabled horseData)
        {
            // The owning customer is looked up by the horse's ID.
            CustomerManager.Instance.Get_HorseOwner(horseData.Get_ID(), out CustomerData customerData);
            ownerName.text = customerData.CharacterName;

            // Panels are switched before BuildLayout so the layout is built from the visible one.
            pensionInfo.SetActive(true);
            personalInfo.SetActive(false);
            infoLayout.BuildLayout();

            horse.Get_Stable(out Instance_Stable stable);
            // Rent shown is the daily box rent of the stable the horse is in.
            pensionRentText.text = FinanceManager.Do_FormatMoney(stable.BoxDailyRent);
        }

        private void do_SetPersonalInfo()
        {
            LocString ownerString = new LocString("Localization_Windows", "[WIN_HORSE_OWNER_YOU]");
            ownerName.text = ownerString.Get_String();

            pensionInfo.SetActive(false);
            personalInfo.SetActive(true);
            infoLayout.BuildLayout();

            HorseData_Stabled horseData = horse.Get_HorseData();
            personalProductivityText.text = horseData.Get_RideProductivity().ToString();
            sellAmountText.text = FinanceManager.Do_FormatMoney(HorseManager.Instance.Get_HorseSellPrice(horseData));
        }

        private void do_SetCareTime(LocalizationText text, HorseCareType type)
        {
            horse.Get_HorseData().Get_TimerState(type, out HorseCarePhase phase, out GameTime caredAt);

            // Color is reset on every call because the text objects are reused between horses, and
            // red from an earlier horse would otherwise stay.
            text.Do_SetColor(new Color(0.1f, 0.1f, 0.1f));

            // NotRequired shows a dash and Satisfied shows caredAt formatted as a time span; every
            // other phase shows the red localized "now" text.
            if (phase == HorseCarePhase.NotRequired)
            {
                text.Do_SetRegularText("-");
            }
            else if (phase == HorseCarePhase.Satisfied)
            {
                text.Do_SetRegularText(caredAt.Get_StringTimeSpanStyle());
            }
            else
            {
                text.Do_SetColor(Color.red);
                text.Do_SetText(new LocString("Localization_Windows", "[WIN_HORSE_NOW]"));
            }
        }

        // ================================================================================================================

        private void on_CameraButton()
        {
            // Camera moves to the horse before the window closes so the player sees it.
            CameraControls.Instance.Do_LookAtTransform(horse.transform, 0.8f);
            do_Close();
        }

        private void on_CancelContractButton()
        {
            HorseData_Stabled horseData = horse.Get_HorseData();
            // The button is enabled for any horse once unlocked, so a non-pension horse is refused
            // here and its ID is logged.
            if (horseData.Type != HorseType.Pension)
            {
                Debug.LogError(horse.Get_ID());
                return;
            }

            LocString question = new LocString("Localization_Windows", "[WIN_HORSE_CONTRACT_CANCEL_CONFIRM]", horseData.Name);

            // Removal runs only when the popup is confirmed. The owner is looked up again at that
            // moment, and removing that customer is how the contract is cancelled here.
            Window_Popup.Show(question, () =>
            {
                CustomerManager.Instance.Get_HorseOwner(horseData.Get_ID(), out CustomerData customerData);
                CustomerManager.Instance.Do_RemoveCustomer(customerData);
                WindowManager.Instance.Do_CloseWindow(this);
            });
        }

        private void on_SellHorseButton()
        {
            HorseData_Stabled horseData = horse.Get_HorseData();
            if (horseData.Type != HorseType.Personal)
            {
                Debug.LogError(horse.Get_ID());
                return;
            }

            // Price is taken once before the popup so the confirmed sale logs the same price the
            // question showed.
            int price = HorseManager.Instance.Get_HorseSellPrice(horseData);
            LocString question = new LocString("Localization_Windows", "[WIN_HORSE_SELL_CONFIRM]", horseData.Name, FinanceManager.Do_FormatMoney(price));

            Window_Popup.Show(question, () =>
            {
                HorseManager.Instance.Do_SellPersonalHorse(horseData);
                Analytics.Do_LogHorseSold(price, horseData.StabledSinceDay, horseData.Get_RideProductivity());
                WindowManager.Instance.Do_CloseWindow(this);
            });
        }

        private void on_PlaceHorse()
        {
            // The window closes first; then the horse is either brought in from outside or handed
            // to the placer to be moved to a box.
            do_Close();

            if (horse.Get_IsOutside(out HorseArea_Outside outside))
            {
                horse.Do_BringInside();
            }
            else
            {
                HorsePlacer.Instance.Do_MoveHorseToBox(horse);
            }
        }
    }
}
