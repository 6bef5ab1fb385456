/*
 * Gives every ITouchable callback an empty virtual body, so subclasses override only the events
 * they react to.
 */
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Default implementation for ITouchable.
    /// </summary>
    public abstract class Touchable : MonoBehaviour, ITouchable
    {
        public virtual void Input_OnStartTouch(Vector3 worldPosition) { }
        public virtual void Input_OnHolding() { }
        public virtual void Input_OnEndTouch() { }
        public virtual void Input_OnPressed() { }
    }
}
