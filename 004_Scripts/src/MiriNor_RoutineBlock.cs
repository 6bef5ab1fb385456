/*
 * Wraps a start value, an end value and a callback so that a caller holding only the abstract
 * RoutineBlock can drive any of these value types with one float progress value. Each concrete
 * block interpolates with the Unclamped lerp for its type and passes the result to onLerp. Nothing
 * is stored between calls, so a block can be stepped in any order or repeated.
 */
using UnityEngine;

namespace MiriNor
{
    public abstract class RoutineBlock
    {
        /// <summary>
        /// Takes a progress value where 0 gives startValue and 1 gives endValue; values outside
        /// that range are not clamped.
        /// </summary>
        public abstract void Lerp(float l);
    }

	public class FloatRoutineBlock :
		RoutineBlock
	{
        public System.Action<float> onLerp;

        public float startValue;
        public float endValue;

        public FloatRoutineBlock(System.Action<float> onLerp, float startValue, float endValue)
        {
            this.onLerp = onLerp;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        public override void Lerp(float l)
        {
            // Because the lerp is unclamped, with startValue 0, endValue 10 and l 1.5 the callback
            // receives 15; when onLerp is null the call does nothing.
            onLerp?.Invoke(Mathf.LerpUnclamped(startValue, endValue, l));
        }
    }

	public class Vector2RoutineBlock :
		RoutineBlock
	{
        public System.Action<Vector2> onLerp;

        public Vector2 startValue;
        public Vector2 endValue;

        public Vector2RoutineBlock(System.Action<Vector2> onLerp, Vector2 startValue, Vector2 endValue)
        {
            this.onLerp = onLerp;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        public override void Lerp(float l)
        {
            onLerp?.Invoke(Vector2.LerpUnclamped(startValue, endValue, l));
        }
    }

	public class Vector3RoutineBlock :
		RoutineBlock
	{
        public System.Action<Vector3> onLerp;

        public Vector3 startValue;
        public Vector3 endValue;

        public Vector3RoutineBlock(System.Action<Vector3> onLerp, Vector3 startValue, Vector3 endValue)
        {
            this.onLerp = onLerp;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        public override void Lerp(float l)
        {
            onLerp?.Invoke(Vector3.LerpUnclamped(startValue, endValue, l));
        }
    }

    public class ColorRoutineBlock :
        RoutineBlock
    {
        public System.Action<Color> onLerp;

        public Color startValue;
        public Color endValue;

        public ColorRoutineBlock(System.Action<Color> onLerp, Color startValue, Color endValue)
        {
            this.onLerp = onLerp;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        public override void Lerp(float l)
        {
            onLerp?.Invoke(Color.LerpUnclamped(startValue, endValue, l));
        }
    }
}
