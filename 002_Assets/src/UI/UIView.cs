/*
 * A MonoBehaviour that meets its IView and ITransform contracts with plain auto-properties and
 * empty method bodies. Each property only stores and returns what is assigned to it, and no method
 * changes any state.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace SELTAVEL.UI
{
    public class UIView : MonoBehaviour, IView<UIView,UIWindow>, ITransform
    {
        /// <summary>
        /// Only serialization sets this, because the setter is private. UIController holds its own
        /// serialized reference back to a view.
        /// </summary>
        [field:SerializeField] public UIController Controller { get; private set; }
        public Camera camera; 
        
        protected virtual void Awake()
        {
            
        }

        protected virtual void Start()
        {
            
        }

        #region IView implementation

        public float Depth { get; set; }
        public UIController RootViewController { get; set; }
        
        /// <summary>
        /// Both parameters are ignored, and the completion callback is not called.
        /// </summary>
        public void Dismiss(bool animated = false, Action compoletion = null)
        {
            
        }
        public void Present(bool animated = false, Action compoletion = null)
        {
            
        }
        
        #endregion

        #region IWindow implementation

        /// <summary>
        /// These values are stored here only. Setting Visible or Alpha does not change the
        /// GameObject or any Canvas.
        /// </summary>
        public float Alpha { get; set; }
        public bool Interactable { get; set; }
        public Rect Rect { get; set; }
        public ITransform Transform { get; set; }
        public bool Visible { get; set; }
        public UIWindow Window { get; set; }
        
        #endregion

        #region IContainer implementation

        /// <summary>
        /// The view passed in is not stored or parented.
        /// </summary>
        public void Add(UIView view)
        {
        }

        #endregion

        #region IViewTransion implementation

        public void BringToFront()
        {
            
        }

        public void SendToBack()
        {
            
        }

        public void Unload()
        {
            
        }

        #endregion
        #region ITransform implementation

        /// <summary>
        /// These lower-case properties are independent of the component's Unity Transform. Setting
        /// position does not move the GameObject.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 scale { get; set; }
        public Matrix4x4 matrix { get; }

        #endregion
    }
}
