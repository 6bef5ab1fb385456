/*
 * Declares two member-less attribute types and an abstract ScriptableObject base for controllers.
 * The base holds a serialized UIView reference and requires subclasses to supply mount, unmount
 * and data-binding hooks.
 */
using System;
using UnityEngine;

namespace SELTAVEL.UI
{
    public class ViewReferenceAttribute : Attribute {}
    
    public class ViewCallbackAttribute : Attribute {}

    [Serializable]
    public abstract class UIController : ScriptableObject
    {
        [field: SerializeField] public UIView UIView { get; private set; }

        protected abstract void Mounted();
        protected abstract void Unmounted();
        protected abstract void SetupDataBindings();
    }
}
