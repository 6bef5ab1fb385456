/*
 * A UIView that requires a Canvas on the same GameObject. It redeclares the window properties,
 * which hides the inherited ones, and re-lists IView, so access through UIWindow or the interface
 * uses these members and not the base class's storage.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace SELTAVEL.UI
{
    [RequireComponent(typeof(Canvas))]
    public class UIWindow : UIView, IView<UIView,UIWindow>
    {
        /// <summary>
        /// Only a private setter exists, and nothing in this class assigns it.
        /// </summary>
        public UIView UIView {get; private set;}
        
        #region IWindow implementation

        public float Alpha { get; set; }
        public bool Interactable { get; set; }
        public Rect Rect { get; set; }
        public ITransform Transform { get; set; }
        public bool Visible { get; set; }
        public UIWindow Window { get; set; }
        
        #endregion
    }
}
