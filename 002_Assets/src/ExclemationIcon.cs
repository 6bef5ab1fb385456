/*
 * Draws a bobbing exclamation marker whose colour reflects a state, and lets one icon stand for a
 * group. An icon can hold sub icons; it listens to their onStateChange and shows the highest state
 * among its own and theirs. It hides itself when that state is NONE. Do_SetExclemationState stores
 * the state, refreshes the icon and then raises onStateChange, so any parent holding it recomputes
 * in turn. Update moves and scales the marker each frame in time with RhythmManager.BounceCount.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class ExclemationIcon : MonoBehaviour, ITouchable
    {
        /// <summary>
        /// Raised after each Do_SetExclemationState so that parent icons can refresh.
        /// </summary>
        public UnityEvent onStateChange { get; private set; } = new();

        [SerializeField] private Transform animTransform;
        [SerializeField] private new Renderer renderer;
        [SerializeField] private Color blueColor;
        [SerializeField] private Color yellowColor;
        [SerializeField] private Color orangeColor;
        [SerializeField] private Color redColor;

        private readonly Vector3 minPosition = new(0, -0.05f, 0);
        private readonly Vector3 maxPosition = new(0,  0.05f, 0);
        private readonly Vector3 minScale = new(0.30f, 0.30f, 0.30f);
        private readonly Vector3 maxScale = new(0.35f, 0.35f, 0.35f);
        private ExclemationState exclemationState;
        private List<ExclemationIcon> subIcons = new();
        private System.Action onPressed;
        private float bounceCount;

        private void Awake()
        {
            // An icon still at NONE when it wakes applies that state, which hides it until a real
            // state is set.
            if (exclemationState == ExclemationState.NONE)
                Do_SetExclemationState(exclemationState);
        }

        public void Do_AddSubIcon(ExclemationIcon icon)
        {
            // Adding the same sub icon twice is ignored, so its listener is not registered twice.
            if (subIcons.Contains(icon))
                return;

            subIcons.Add(icon);
            icon.onStateChange.AddListener(do_SetExclemationState);
            do_SetExclemationState();
        }
        public void Do_RemoveSubIcon(ExclemationIcon icon)
        {
            // Removal recomputes the state, so the parent can drop to a lower colour, or hide when
            // no sub icon or own state remains above NONE.
            subIcons.Remove(icon);
            icon.onStateChange.RemoveListener(do_SetExclemationState);
            do_SetExclemationState();
        }

        public void Do_SetExclemationState(ExclemationState state)
        {
            exclemationState = state;
            do_SetExclemationState();
            onStateChange?.Invoke();
        }

        private Color get_Color(ExclemationState state)
        {
            switch (state)
            {
                case ExclemationState.Blue:
                    return blueColor;
                case ExclemationState.Yellow:
                    return yellowColor;
                case ExclemationState.Orange:
                    return orangeColor;
                case ExclemationState.Red:
                    return redColor;
                // do_SetExclemationState hides the icon on NONE before asking for a colour; any
                // other unmapped state is logged and drawn white.
                default:
                    Debug.LogError(state);
                    return Color.white;
            }
        }

        private ExclemationState get_ExclemationState()
        {
            // With no sub icons the icon's own state is used unchanged.
            int i = subIcons == null ? 0 : subIcons.Count;
            if (i == 0)
                return exclemationState;

            // The own state goes in the last slot, after the sub icon states; two sub icons give a
            // three-entry array.
            ExclemationState[] states = new ExclemationState[i + 1];
            states[i] = exclemationState;

            for (int j = 0; j < i; j++)
                states[j] = subIcons[j].exclemationState;

            return Get_HighestState(states);
        }
        private void do_SetExclemationState()
        {
            ExclemationState state = get_ExclemationState();

            if (state == ExclemationState.NONE)
            {
                // The whole object is deactivated, so Update and the bounce also stop until a
                // state is set again.
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            Color color = get_Color(state);
            renderer.material.color = color;
        }

        public void Input_OnStartTouch(Vector3 worldPosition) { }
        public void Input_OnHolding() { }
        public void Input_OnEndTouch() { }
        public virtual void Input_OnPressed()
        {
            onPressed?.Invoke();
        }

        /// <summary>
        /// This function should take an array of ExclemationStates, and return the highest state.
        /// But it only works with consecutive values in ExclemationState.
        /// </summary>
        /// <param name="states"></param>
        /// <returns></returns> 
        public static ExclemationState Get_HighestState(params ExclemationState[] states)
        {
            if (states == null || states.Length == 0)
                return ExclemationState.NONE;

            if (states.Length == 1)
                return states.First();

            // Compares the underlying integers, starting from 0. Values 1, 3 and 2 give 3, which
            // is cast back to the enum.
            int highestIndex = 0;
            int state;
            foreach(ExclemationState s in states)
            {
                state = System.Convert.ToInt32(s);
                if (state > highestIndex)
                    highestIndex = state;
            }

            return (ExclemationState)highestIndex;
        }

        private void Update()
        {
            // BounceCount is the interpolation factor, and Vector3.Lerp clamps it to 0..1. The
            // marker therefore moves between 0.05 below and 0.05 above its centre and grows from
            // 0.30 to 0.35 scale.
            bounceCount = RhythmManager.BounceCount;

            animTransform.localPosition = Vector3.Lerp(minPosition, maxPosition, bounceCount);
            animTransform.localScale = Vector3.Lerp(minScale, maxScale, bounceCount);
        }
    }
}
