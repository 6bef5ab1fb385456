/*
 * Runs a modal color picker for painting buildings. Do_PickColor stores the starting color, the
 * fallback color and the two callbacks, opens the UI, and hijacks input on every tracked
 * GridObject so that clicking a building samples its color. Sliders, palette buttons, the eraser
 * and building clicks all set currentColor, then refresh the sliders, the swatch and the onPreview
 * callback. Cancel or closing reports startColor through onPicked, and Done reports currentColor.
 * Both go through do_SetPickingMode(false), which returns every token and hijack taken while
 * picking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiriNor;

namespace SELTAVEL
{
    public class ColorPicker : SpecialUI<ColorPicker>
    {
        [SerializeField]
        MH_Button cancelButton;
        [SerializeField]
        MH_Button doneButton;

        [SerializeField]
        MH_Button[] paletteButtons;
        [SerializeField]
        Color[] paletteColors;
        [SerializeField]
        MH_Button eraserButton;
        
        [SerializeField]
        Slider redSlider;
        [SerializeField]
        Slider greenSlider;
        [SerializeField]
        Slider blueSlider;

        [SerializeField]
        Image colorDisplay;

        /// <summary>
        /// Holds one hijack per tracked GridObject while picking. Non-building objects also get
        /// one, with a null action, and each entry's token group is returned when picking mode
        /// changes.
        /// </summary>
        List<HijackObject> colorHijacks = new List<HijackObject>();

        Action<Color> onPicked;
        Action<Color> onPreview;
        /// <summary>
        /// These tokens are held from the start of picking until do_SetPickingMode(false) returns
        /// them.
        /// </summary>
        ActionTokenGroup disableCharacterCollidersToken = new ActionTokenGroup();
        ActionToken pauseTimeToken;
        ActionToken disableInputToken;
        /// <summary>
        /// Pending timer that hands input back after a slider change. It is stopped before a new
        /// one starts and when picking ends.
        /// </summary>
        Coroutine enableInputRoutine;

        /// <summary>
        /// startColor is what cancel reports, defaultColor is what the eraser applies, and
        /// currentColor is the live selection.
        /// </summary>
        Color startColor;
        Color defaultColor;
        Color currentColor;

        protected override void Awake()
        {
            base.Awake();
            redSlider.onValueChanged.AddListener(on_SliderValueChange);
            greenSlider.onValueChanged.AddListener(on_SliderValueChange);
            blueSlider.onValueChanged.AddListener(on_SliderValueChange);
            cancelButton.onInteracted.AddListener(on_CancelButton);
            doneButton.onInteracted.AddListener(on_DoneButton);
            for (int i = 0; i < paletteButtons.Length; i++)
            {
                // Copies the loop index for the closure. C# shares a single `for` variable across
                // all iterations, so capturing `i` would pass paletteButtons.Length (for example 3
                // with three buttons) to every handler.
                int ii = i;
                paletteButtons[i].onInteracted.AddListener(delegate () { on_PalettePressed(ii); });
            }
            eraserButton.onInteracted.AddListener(on_EraserPressed);
            // The picker stays hidden until Do_PickColor activates it.
            gameObject.SetActive(false);
        }

        public void Do_PickColor(Color currentColor, Color defaultColor, Action<Color> onPicked, Action<Color> onPreview)
        {
            startColor = currentColor;
            this.defaultColor = defaultColor;
            this.onPicked = onPicked;
            this.onPreview = onPreview;

            // This call must come before the loop. It returns and clears any earlier hijacks, and
            // if it ran afterwards it would discard the ones created here.
            do_SetPickingMode(true);
            for (int i = 0; i < TrackInstances<GridObject>.Get_InstanceCount(); i++)
            {
                HijackObject hijack;
                GridObject grid = TrackInstances<GridObject>.Get_Instance(i);
                if(grid is Instance_Building building)
                {
                    hijack = new HijackObject(delegate() { on_InputHijack(building); });
                }
                else
                {
                    hijack = new HijackObject(null);
                }
                TrackInstances<GridObject>.Get_Instance(i).Do_HijackInput(hijack.tokenGroup);
                colorHijacks.Add(hijack);
            }

            // The color is applied after the hijacks are set up. Sliders are updated without
            // notification, so opening the picker does not start the input-disable timer.
            this.currentColor = currentColor;
            do_SetSliderValues();
            do_ShowCurrentColor();
        }

        /// <summary>
        /// Closing counts as cancelling, so the caller gets startColor back.
        /// </summary>
        public override void Do_CloseUI()
        {
            on_CancelButton();
        }

        void do_SetPickingMode(bool isPicking)
        {
            gameObject.SetActive(isPicking);
            for (int i = 0; i < colorHijacks.Count; i++)
            {
                colorHijacks[i].tokenGroup.Do_Return();
            }
            colorHijacks.Clear();

            if (isPicking)
            {
                CharacterModel.Do_DisableColliders(ref disableCharacterCollidersToken);
                TimeManager.Instance.pauseTokenKeeper.Do_RefreshToken(ref pauseTimeToken);
            }
            else
            {
                // The pending re-enable is stopped here because the input token is returned
                // directly a few lines below.
                if(enableInputRoutine != null)
                {
                    Coroutines.StopCoroutine(enableInputRoutine);
                }
                disableCharacterCollidersToken.Do_Return();
                ActionToken.Do_Return(ref pauseTimeToken);
                ActionToken.Do_Return(ref disableInputToken);
            }
        }

        /// <summary>
        /// Sliders work on a 0–100 scale, while color channels run from 0 to 1. For example, r =
        /// 0.5 sets the slider to 50. SetValueWithoutNotify keeps on_SliderValueChange from firing
        /// on these programmatic changes.
        /// </summary>
        void do_SetSliderValues()
        {
            redSlider.SetValueWithoutNotify(currentColor.r * 100f);
            greenSlider.SetValueWithoutNotify(currentColor.g * 100f);
            blueSlider.SetValueWithoutNotify(currentColor.b * 100f);
        }

        void do_ShowCurrentColor()
        {
            colorDisplay.color = currentColor;
            // onPreview receives every intermediate color, whereas onPicked only receives the
            // final one.
            onPreview?.Invoke(currentColor);
        }

        void on_InputHijack(Instance_Building building)
        {
            // If the building reports no color, the current selection is left unchanged.
            if (!building.Get_Color(out Color readColor))
            {
                return;
            }
            currentColor = readColor;
            do_SetSliderValues();
            do_ShowCurrentColor();
        }
        /// <summary>
        /// Rebuilds the color from all three sliders and ignores `f`, because any slider can
        /// trigger this. Sliders at 50, 25 and 100 give (0.5, 0.25, 1). The three-argument Color
        /// constructor sets alpha to 1.
        /// </summary>
        void on_SliderValueChange(float f)
        {
            currentColor = new Color(redSlider.value * 0.01f, greenSlider.value * 0.01f, blueSlider.value * 0.01f);
            
            do_ShowCurrentColor();

            // Every slider change disables input and restarts the 0.5 delay. Input therefore comes
            // back only after the last change in a drag.
            if(enableInputRoutine != null)
            {
                Coroutines.StopCoroutine(enableInputRoutine);
            }
            InputManager.Instance.disableInput.Do_RefreshToken(ref disableInputToken);
            enableInputRoutine = Coroutines.PlayCoroutine(Coroutines.InvokeAction(0.5f, () =>
            {
                ActionToken.Do_Return(ref disableInputToken);
            }));
        }
        void on_PalettePressed(int index)
        {
            // paletteColors is indexed by button position, so it needs at least as many entries as
            // paletteButtons.
            currentColor = paletteColors[index];
            do_SetSliderValues();
            do_ShowCurrentColor();
        }
        void on_EraserPressed()
        {
            currentColor = defaultColor;
            do_SetSliderValues();
            do_ShowCurrentColor();
        }

        void on_CancelButton()
        {
            do_SetPickingMode(false);
            onPicked?.Invoke(startColor);
        }
        void on_DoneButton()
        {
            // The painting is logged only on Done. onPicked runs after the tokens are returned.
            BuildingManager.Instance.Do_LogBuildingPainted();
            do_SetPickingMode(false);
            onPicked?.Invoke(currentColor);
        }
    }
}
