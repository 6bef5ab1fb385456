/*
 * Shows a radial menu of care actions for one selected horse, built on RadialContextMenu.
 * Do_ShowContextMenu picks the horse. do_SetHorse reads each care timer's phase into careStateDict
 * and colours every button from it. The base class then calls do_EnableContextButtons, which turns
 * the stored enable flags into button input. While the menu is open, on_MinuteStep compares fresh
 * phases against careStateDict each in-game minute and rebuilds only when one has moved, and
 * Do_CloseUI clears the horse fields the handlers read.
 */
using System.Collections.Generic;
using UnityEngine;
using MiriNor;
using TMPro;

namespace SELTAVEL
{
    public class HorseContextMenu : RadialContextMenu<HorseContextMenu>
    {
        [Header("Horse Context Menu")]
        [SerializeField]private RadialContextMenuButton infoContextButton;
        [SerializeField]private MH_ButtonColored infoColoredButton;

        [SerializeField]private RadialContextMenuButton foodContextButton;
        [SerializeField]private MH_ButtonColored foodColoredButton;

        [SerializeField]private RadialContextMenuButton waterContextButton;
        [SerializeField]private MH_ButtonColored waterColoredButton;

        [SerializeField]private RadialContextMenuButton brushContextButton;
        [SerializeField]private MH_ButtonColored brushColoredButton;

        [SerializeField]private RadialContextMenuButton manureContextButton;
        [SerializeField]private MH_ButtonColored manureColoredButton;

        [SerializeField]private RadialContextMenuButton strawContextButton;
        [SerializeField]private MH_ButtonColored strawColoredButton;

        [SerializeField]private RadialContextMenuButton outsideContextButton;
        [SerializeField]private MH_ButtonColored outsideColoredButton;

        [SerializeField]private Sprite moveOutsideIcon;
        [SerializeField]private Sprite moveInsideIcon;

        [SerializeField]private ButtonColors isSatisfiedColors;
        [SerializeField]private ButtonColors isDueColors;
        [SerializeField]private ButtonColors isOverDueColors;

        [SerializeField]private GameObject scheduledPaddockTimeObject;
        [SerializeField]private TextMeshProUGUI scheduledPaddockTimeText;
        [SerializeField]private GameObject scheduledRideTimeObject;
        [SerializeField]private TextMeshProUGUI scheduledRideTimeText;

        /// <summary>
        /// Set from do_SetButton's result: true when that care is at NeedsAttention or worse.
        /// do_EnableContextButtons copies these flags onto the coloured buttons' input.
        /// </summary>
        private bool enableFoodButton;
        private bool enableWaterButton;
        private bool enableBrushButton;
        private bool enableManureButton;
        private bool enableStrawButton;

        /// <summary>
        /// Last phase seen for each care type of the current horse, which on_MinuteStep compares
        /// against. It holds the five care buttons' types, OutsideTime, Dentist, HoofSmith and
        /// Deworming.
        /// </summary>
        private Dictionary<HorseCareType, HorseCarePhase> careStateDict = new Dictionary<HorseCareType, HorseCarePhase>();

        private Instance_Horse horseInstance;
        private HorseData_Stabled horseData;

        protected override void Awake()
        {
            base.Awake();

            infoContextButton.Do_Subscribe(on_InfoButton);
            
            foodContextButton.Do_Subscribe(on_FoodButton);
            waterContextButton.Do_Subscribe(on_WaterButton);
            brushContextButton.Do_Subscribe(on_BrushButton);
            manureContextButton.Do_Subscribe(on_ManureButton);
            strawContextButton.Do_Subscribe(on_StrawButton);

            outsideContextButton.Do_Subscribe(on_OutsideButton);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            TimeManager.onNewMinuteStep.AddListener(on_MinuteStep);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            TimeManager.onNewMinuteStep.RemoveListener(on_MinuteStep);
        }

        /// <summary>
        /// Polled every frame so the menu closes once the horse it points at is hidden. Do_CloseUI
        /// then nulls horseInstance, so later frames return early.
        /// </summary>
        private void Update()
        {
            if(horseInstance == null) { return; }

            if(horseInstance.gameObject.activeInHierarchy == false)
            {
                Do_CloseUI();
            }
        }

        /// <summary>
        /// A null horse is ignored. Tapping the horse already shown plays a head shake and emoji
        /// and leaves the menu as it is. A different horse while the menu is open retargets the
        /// same menu without the hide-and-spawn animation. Otherwise the menu opens fresh through
        /// the base class.
        /// </summary>
        public void Do_ShowContextMenu(Instance_Horse horse)
        {
            if(horse == null) { return; }

            Singleton<BuildingContextMenu>.Instance.Do_CloseUI();
            Singleton<DogContextMenu>.Instance.Do_CloseUI();
            Singleton<CharacterContextMenu>.Instance.Do_CloseUI();

            if(horseInstance != null)
            {
                if(horseInstance == horse)
                {
                    horse.Animator.Do_HeadShake();
                    horse.Emoji.Do_ShowEmoji();

                    return;
                }

                // Drift checking is paused until the camera reaches the new horse; otherwise the
                // camera, still far from it, would close the menu on the next LateUpdate.
                do_SetHorse(horse);
                do_EnableContextButtons();

                worldTransformToTrack = horse.transform;
                checkCameraDrift = false;
                Singleton<CameraControls>.Instance.Do_LookAtTransform(horse.transform, 0.9f, 1f, EaseType.easeInOutCubic, CalculateType.Slope, () => { checkCameraDrift = true; });

                return;
            }

            // On a fresh open, the base class hides the buttons, moves the camera with zoom 0.9
            // and calls do_EnableContextButtons after its delay.
            do_SetHorse(horse);
            do_ShowContextMenu(horse.transform, 0.9f);
        }

        public override void Do_CloseUI()
        {
            base.Do_CloseUI();

            horseInstance = null;
            horseData = null;
        }

        /// <summary>
        /// Called by the base class after its open delay, and directly when switching horses. All
        /// seven buttons are made visible, so the base fans out all of them. Only the five care
        /// buttons get their input set from the flags; info and outside input is not touched here.
        /// </summary>
        protected override void do_EnableContextButtons()
        {
            infoContextButton.Do_Enable();

            foodContextButton.Do_Enable();
            waterContextButton.Do_Enable();
            brushContextButton.Do_Enable();
            manureContextButton.Do_Enable();
            strawContextButton.Do_Enable();

            outsideContextButton.Do_Enable();

            foodColoredButton.Do_SetInputEnabled(enableFoodButton);
            waterColoredButton.Do_SetInputEnabled(enableWaterButton);
            brushColoredButton.Do_SetInputEnabled(enableBrushButton);
            manureColoredButton.Do_SetInputEnabled(enableManureButton);
            strawColoredButton.Do_SetInputEnabled(enableStrawButton);
        }

        private void do_SetHorse(Instance_Horse horse)
        {
            horseInstance = horse;
            horseData = horse.Get_HorseData();

            // Clearing first lets the Add calls below succeed, since Dictionary.Add throws on a
            // key that is already present.
            careStateDict.Clear();

            do_SetTimeText();

            enableFoodButton = do_SetButton(foodContextButton, foodColoredButton, HorseCareType.PrimaryFood);
            enableWaterButton = do_SetButton(waterContextButton, waterColoredButton, HorseCareType.Water);
            enableBrushButton = do_SetButton(brushContextButton, brushColoredButton, HorseCareType.Brush);
            enableManureButton = do_SetButton(manureContextButton, manureColoredButton, HorseCareType.RemoveManure);
            enableStrawButton = do_SetButton(strawContextButton, strawColoredButton, HorseCareType.PlaceStraw);

            // The outside button is coloured by its timer, but the result is not kept, so its
            // input is never gated. Its icon shows the move available now: inside when the horse
            // is out.
            do_SetButton(outsideContextButton, outsideColoredButton, HorseCareType.OutsideTime);
            outsideContextButton.Do_SetIcon(horse.Get_IsOutside(out var outisdeArea) ? moveInsideIcon : moveOutsideIcon);

            // These three timers have no button of their own. They are recorded so on_MinuteStep
            // watches them, and the info button shows the worst of them.
            horseData.Get_TimerState(HorseCareType.Dentist, out var dentistPhase, out _);
            careStateDict.Add(HorseCareType.Dentist, dentistPhase);

            horseData.Get_TimerState(HorseCareType.HoofSmith, out var blacksmithPhase, out _);
            careStateDict.Add(HorseCareType.HoofSmith, blacksmithPhase);

            horseData.Get_TimerState(HorseCareType.Deworming, out var dewormingPhase, out _);
            careStateDict.Add(HorseCareType.Deworming, dewormingPhase);

            // Worst is the highest enum value, which matches urgency only while HorseCarePhase
            // lists NONE, Satisfied, NeedsAttention, Overdue, Neglected in that order. With
            // Satisfied, Overdue and NeedsAttention, the info button then takes Overdue's orange
            // mark.
            HorseCarePhase maxPhase = (HorseCarePhase)Mathf.Max((int)dentistPhase, (int)blacksmithPhase, (int)dewormingPhase);
            do_SetButton(infoContextButton, infoColoredButton, maxPhase);
        }

        /// <summary>
        /// Reads one timer's current phase and records it in careStateDict, inserting or
        /// overwriting, then styles the buttons and returns whether the care is due. With no horse
        /// set, it returns false and leaves the buttons untouched.
        /// </summary>
        private bool do_SetButton(RadialContextMenuButton contextButton, MH_ButtonColored coloredButton, HorseCareType careType)
        {
            if(horseData == null) { return false; }

            horseData.Get_TimerState(careType, out var carePhase, out _);

            if(careStateDict.ContainsKey(careType) == false)
            {
                careStateDict.Add(careType, carePhase);
            }
            else
            {
                careStateDict[careType] = carePhase;
            }

            return do_SetButton(contextButton, coloredButton, carePhase);
        }

        /// <summary>
        /// Maps a phase to an exclamation mark and colour set and reports whether the player can
        /// act. Overdue and Neglected share colours and differ only by the orange or red mark. Any
        /// unlisted value is logged and shown as satisfied.
        /// </summary>
        private bool do_SetButton(RadialContextMenuButton contextButton, MH_ButtonColored coloredButton, HorseCarePhase carePhase)
        {
            switch (carePhase)
            {
                case HorseCarePhase.NONE:
                case HorseCarePhase.Satisfied:
                    contextButton.Do_SetExclemationState(ExclemationState.NONE);
                    coloredButton.Do_SetButtonColors(isSatisfiedColors);

                    return false;

                case HorseCarePhase.NeedsAttention:
                    contextButton.Do_SetExclemationState(ExclemationState.Yellow);
                    coloredButton.Do_SetButtonColors(isDueColors);

                    return true;

                case HorseCarePhase.Overdue:
                    contextButton.Do_SetExclemationState(ExclemationState.Orange);
                    coloredButton.Do_SetButtonColors(isOverDueColors);

                    return true;

                case HorseCarePhase.Neglected:
                    contextButton.Do_SetExclemationState(ExclemationState.Red);
                    coloredButton.Do_SetButtonColors(isOverDueColors);

                    return true;
            }

            Debug.LogError(carePhase);

            contextButton.Do_SetExclemationState(ExclemationState.NONE);
            coloredButton.Do_SetButtonColors(isSatisfiedColors);

            return false;
        }

        /// <summary>
        /// Each label is shown only for a set time still ahead of the current game time. Its text
        /// is written even when the label stays hidden.
        /// </summary>
        private void do_SetTimeText()
        {
            if(horseData == null) { return; }

            GameTime time = Singleton<TimeManager>.Instance.CurrentTime;

            GameTime paddockTime = horseData.Get_ScheduledPaddockTime();
            scheduledPaddockTimeText.text = paddockTime.Get_StringClockStyle();
            scheduledPaddockTimeObject.SetActive(paddockTime.Get_IsNull() == false && paddockTime.Get_IsAfter(time));

            GameTime rideTime = horseData.Get_NextScheduledRideTime();
            scheduledRideTimeText.text = rideTime.Get_StringClockStyle();
            scheduledRideTimeObject.SetActive(rideTime.Get_IsNull() == false && rideTime.Get_IsAfter(time));
        }

        /// <summary>
        /// Rebuilding only on a phase change keeps buttons and flags steady unless a timer crosses
        /// a phase boundary.
        /// </summary>
        private void on_MinuteStep()
        {
            // A type missing from careStateDict is logged and counted as unchanged, so it never
            // triggers a rebuild.
            bool get_IsSame(HorseCareType careType)
            {
                if(careStateDict.TryGetValue(careType, out var carePhase) == false)
                {
                    Debug.LogError(careType);

                    return true;
                }

                horseData.Get_TimerState(careType, out var newCarePhase, out _);

                return newCarePhase == carePhase;
            }

            // The && chain stops at the first changed type, and a single change is enough to
            // rebuild everything.
            if(get_IsSame(HorseCareType.PrimaryFood)
                && get_IsSame(HorseCareType.Water)
                && get_IsSame(HorseCareType.RemoveManure)
                && get_IsSame(HorseCareType.PlaceStraw)
                && get_IsSame(HorseCareType.Brush)
                && get_IsSame(HorseCareType.Dentist)
                && get_IsSame(HorseCareType.HoofSmith)
                && get_IsSame(HorseCareType.Deworming)
                && get_IsSame(HorseCareType.OutsideTime))
            {
                return;
            }

            Debug.Log("Phase change!");
            do_SetHorse(horseInstance);
            do_EnableContextButtons();
        }

        private void on_InfoButton()
        {
            // Kept in a local because Do_CloseUI nulls horseInstance before the window is opened.
            var horse = horseInstance;

            Do_CloseUI();

            Singleton<WindowManager>.Instance.Do_AddWindow<Window_Horse>().Do_SetWindow(horse);
        }
        
        /// <summary>
        /// Performs the care, then restyles just this button and records its new phase. Input is
        /// only switched off here, never on, so the button stays usable while its phase is still
        /// due.
        /// </summary>
        private void on_FoodButton()
        {
            horseData.Do_PlayerCareForHorse(HorseCareType.PrimaryFood);

            if(horseData == null) { return; }

            enableFoodButton = do_SetButton(foodContextButton, foodColoredButton, HorseCareType.PrimaryFood);

            horseData.Get_TimerState(HorseCareType.PrimaryFood, out var carePhase, out _);
            careStateDict[HorseCareType.PrimaryFood] = carePhase;

            if(enableFoodButton == false)
            {
                foodColoredButton.Do_SetInputEnabled(false);
            }
        }
        
        /// <summary>
        /// Same steps as on_FoodButton, for the Water timer.
        /// </summary>
        private void on_WaterButton()
        {
            horseData.Do_PlayerCareForHorse(HorseCareType.Water);

            if(horseData == null) { return; }

            enableWaterButton = do_SetButton(waterContextButton, waterColoredButton, HorseCareType.Water);
            
            horseData.Get_TimerState(HorseCareType.Water, out var carePhase, out _);
            careStateDict[HorseCareType.Water] = carePhase;

            if(enableWaterButton == false)
            {
                waterColoredButton.Do_SetInputEnabled(false);
            }
        }

        private void on_BrushButton()
        {
            horseData.Do_PlayerCareForHorse(HorseCareType.Brush);

            if(horseData == null) { return; }

            enableBrushButton = do_SetButton(brushContextButton, brushColoredButton, HorseCareType.Brush);

            horseData.Get_TimerState(HorseCareType.Brush, out var carePhase, out _);
            careStateDict[HorseCareType.Brush] = carePhase;

            if(enableBrushButton == false)
            {
                brushColoredButton.Do_SetInputEnabled(false);
            }
        }
        
        private void on_ManureButton()
        {
            horseData.Do_PlayerCareForHorse(HorseCareType.RemoveManure);

            if(horseData == null) { return; }

            enableManureButton = do_SetButton(manureContextButton, manureColoredButton, HorseCareType.RemoveManure);

            horseData.Get_TimerState(HorseCareType.RemoveManure, out var carePhase, out _);
            careStateDict[HorseCareType.RemoveManure] = carePhase;

            if(enableManureButton == false)
            {
                manureColoredButton.Do_SetInputEnabled(false);
            }
        }
        
        private void on_StrawButton()
        {
            horseData.Do_PlayerCareForHorse(HorseCareType.PlaceStraw);

            if(horseData == null) { return; }

            enableStrawButton = do_SetButton(strawContextButton, strawColoredButton, HorseCareType.PlaceStraw);

            horseData.Get_TimerState(HorseCareType.PlaceStraw, out var carePhase, out _);
            careStateDict[HorseCareType.PlaceStraw] = carePhase;

            if(enableStrawButton == false)
            {
                strawColoredButton.Do_SetInputEnabled(false);
            }
        }

        /// <summary>
        /// The horse is captured first because Do_CloseUI clears horseInstance. A horse that is
        /// outside is brought straight back in. Otherwise the camera stops looking at it and
        /// HorsePlacer moves it to a paddock, with both extra arguments null.
        /// </summary>
        private void on_OutsideButton()
        {
            var horse = horseInstance;

            if (horse.Get_IsOutside(out _))
            {
                Do_CloseUI();
                
                horse.Do_BringInside();
            }
            else
            {
                Do_CloseUI();

                Singleton<CameraControls>.Instance.Do_StopLooking();
                Singleton<HorsePlacer>.Instance.Do_MoveHorseToPaddock(horse, null, null);
            }
        }
    }
}
