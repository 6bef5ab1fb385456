using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Receives the touch events of a TouchableEvents object.
    /// </summary>
    public interface ITouchable
    {
        /// <summary>
        /// World position of the hit that began this touch.
        /// </summary>
        void Input_OnStartTouch(Vector3 worldPosition);
        void Input_OnHolding();
        void Input_OnEndTouch();
        void Input_OnPressed();
    }
}
