/*
 * A windmill whose blades turn with a daily wind shared by all windmills. The first windmill to
 * reach a new day rolls a wind direction and strength into static fields. Every windmill then aims
 * its direction anchor from that shared wind. After loading it runs a frame coroutine that spins
 * the blades by strength and time multiplier. Trail lifetimes follow the pause state and the time
 * multiplier.
 */
using System;
using System.Collections;
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_Decoration_Windmill : Instance_Decoration
    {
        [Header("Windmill")]
        [SerializeField] private Transform windmillDirectionAnchor;
        [SerializeField] private Transform windmillRotateAnchor;
        [SerializeField] private Renderer colorRenderer;
        [SerializeField] private Color defaultColor;
        [SerializeField] private TrailRenderer[] trailrenderers;

        /// <summary>
        /// The shared wind is rolled once per day; -1 makes sure the first call rolls it.
        /// </summary>
        private static int lastWindDirectionUpdateDay = -1;
        private static float windDirection;
        private static float windStrength;

        protected override void Start()
        {
            base.Start();
            TimeManager.onTimePauseChange.AddListener(on_PauseChange);
            TimeManager.onTimeMultiplierChange.AddListener(on_TimeMultiplierChange);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TimeManager.onTimePauseChange.RemoveListener(on_PauseChange);
            TimeManager.onTimeMultiplierChange.RemoveListener(on_TimeMultiplierChange);
        }

        public override bool Get_HasContextWindow()
        {
            return true;
        }

        public override bool Get_Color(out Color color)
        {
            color = colorRenderer.material.color;
            return true;
        }

        public override bool Get_DefaultColor(out Color color)
        {
            color = defaultColor;
            return true;
        }

        public override bool Get_CanBeColored() => true;

        /// <summary>
        /// The base stores the color, then a null stored color shows defaultColor on this renderer.
        /// </summary>
        public override void Do_SetColor(Color color)
        {
            base.Do_SetColor(color);
            if (buildingColor.isNull)
            {
                Get_DefaultColor(out color);
            }
            colorRenderer.material.color = color;
        }

        public override void Do_ShowContextWindow()
        {
            Singleton<WindowManager>.Instance.Do_AddWindow<Window_Windmill>(false).Do_SetWindow(this);
        }

        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);

            // Only the first windmill to see a new day rerolls the wind, so every windmill faces
            // the same way.
            if (Singleton<TimeManager>.Instance.CurrentDay != lastWindDirectionUpdateDay)
            {
                lastWindDirectionUpdateDay = Singleton<TimeManager>.Instance.CurrentDay;
                // A result of 2 gives 2*90+45 = 225 degrees; strength 3 gives 0.9.
                windDirection = PredRandom.Range(0, 4) * 90 + 45;
                windStrength = PredRandom.Range(0, 6) * 0.3f;
            }
            
            // Subtracts the building's quarter-turn rotation so the vane faces the world wind:
            // wind 135 with rotation 1 gives a local angle of 45.
            float dir = windDirection - Movement.Get_Rotation() * 90;
            windmillDirectionAnchor.localEulerAngles = new Vector3(0, dir, 0);
            for (int i = 0; i < trailrenderers.Length; i++)
            {
                trailrenderers[i].gameObject.SetActive(true);
                trailrenderers[i].Clear();
            }
        }

        /// <summary>
        /// Runs the start-of-day setup after loading so the vane and trails are correct at once,
        /// then starts spinning.
        /// </summary>
        protected override void on_ReadFinished()
        {
            base.on_ReadFinished();
            On_StartOfDay(Singleton<TimeManager>.Instance.CurrentDay);
            StartCoroutine(routine_Rotate());
        }

        private void on_PauseChange(bool isPaused)
        {
            // While paused, a maximum trail time keeps existing trail points from fading;
            // otherwise a multiplier of 2 gives 0.375 seconds.
            float time = isPaused ? float.MaxValue : 0.75f / Singleton<TimeManager>.Instance.TimeMultiplier;
            for (int i = 0; i < trailrenderers.Length; i++)
            {
                trailrenderers[i].time = time;
            }
        }

        private void on_TimeMultiplierChange()
        {
            float time = 0.75f / Singleton<TimeManager>.Instance.TimeMultiplier;
            for (int i = 0; i < trailrenderers.Length; i++)
            {
                trailrenderers[i].time = time;
            }
        }

        /// <summary>
        /// Turns the blades around the world Z axis at 45 degrees per second, scaled by wind
        /// strength and time multiplier, skipping frames while time is paused.
        /// </summary>
        private IEnumerator routine_Rotate()
        {
            Vector3 axis = new Vector3(0, 0, 1);
            float angle = 45f;
            while (true)
            {
                yield return null;
                if (Singleton<TimeManager>.Instance.IsTimePaused)
                {
                    continue;
                }
                
                windmillRotateAnchor.Rotate(axis, angle * Time.deltaTime * windStrength * Singleton<TimeManager>.Instance.TimeMultiplier, Space.World);
            }
        }
    }
}
