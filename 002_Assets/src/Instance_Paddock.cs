/*
 * A fenced outdoor building that holds horses in one outside horse area and forwards capacity,
 * reservation and day events to it. The fence supplies the building's colour: current and default
 * colours are read from the fence, and setting a colour updates both the base building and the
 * fence material. The area receives minute ticks only while the paddock is enabled.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
	public class Instance_Paddock : Instance_Building
    {
        [Header("Paddock")]
        [SerializeField] private Fence fence;
        [SerializeField] private HorseArea_Outside horseArea;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Paired with the removal in OnDisable so a disabled paddock stops getting minute
            // steps and re-enabling does not add a second listener.
            TimeManager.onNewMinuteStep.AddListener(horseArea.On_MinuteStep);
        }


        protected override void OnDisable()
        {
            base.OnDisable();
            TimeManager.onNewMinuteStep.RemoveListener(horseArea.On_MinuteStep);
        }

        #region Public interface

        public override bool Do_ReadData(SaveFileData saveData)
        {
            // Fence setup runs first, whether or not the base read then succeeds, and the base
            // result is what gets returned.
            fence.Do_SetFence();

            return base.Do_ReadData(saveData);
        }

        public override bool Get_Color(out Color color)
        {
            color = fence.Get_MaterialColor();
            return true;
        }

        public override bool Get_DefaultColor(out Color color)
        {
            color = fence.Get_DefaultColor();
            return true;
        }

        public override bool Get_CanBeColored()
        {
            return fence.Get_CanBeColored();
        }

        public bool Get_HasRoom()
        {
            return horseArea.Get_HasRoom();
        }

        public int Get_MaxHorseCount()
        {
            return horseArea.Get_MaxHorseCount();
        }

        public int Get_HorseCount()
        {
            return horseArea.Get_HorseCount();
        }

        public bool Get_CanReserveSpot()
        {
            return horseArea.Get_CanReserveSpot();
        }

        public override bool Get_HasContextWindow()
        {
            return true;
        }

        public override void Do_ShowContextWindow()
        {
            WindowManager.Instance.Do_AddWindow<Window_Paddock>(false).Do_SetWindow(this);
        }

        public override void Do_SetColor(Color color)
        {
            base.Do_SetColor(color);
            fence.Do_SetMaterialColor(color);
        }

        public bool Do_ReserveSpot(Instance_Horse horse)
        {
            // The result comes straight from the area's slot reservation call.
            return horseArea.Do_ReserveSlot(horse);
        }

        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);
            horseArea.On_StartOfDay(day);
        }

        #endregion
	}
}
