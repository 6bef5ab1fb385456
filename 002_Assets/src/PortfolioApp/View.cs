/*
 * Base MonoBehaviour for UI panels. It holds inspector-assigned canvas, canvas group and rect
 * transform references, plus helpers that reparent a view, stretch it over its parent and move it
 * among its siblings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL.PortfolioApp {
    /// <summary>
    /// Base class for UI Views
    /// </summary>
    public class View : MonoBehaviour, IView {
        /// <summary>
        /// Serializes the auto-property's backing field, so the reference is assigned in the
        /// inspector while other code can only read it.
        /// </summary>
        [field: SerializeField]
        public Canvas canvas { get; private set; }
        [field: SerializeField]
        public CanvasGroup canvasGroup { get; private set; }
        [field: SerializeField]
        public RectTransform rectTransform { get; private set; }
        #region > - - - - - - Properties - - - - - -

        public bool visible { get; set; }
        public float alpha { get; set; }
        public bool interactable { get; set; }
        public Rect rect { get; }

        protected List<Component> contents = new List<Component>();

        #endregion

        #region > - - - - - - Public Methods - - - - - -

        /// <summary>
        /// Views that are not View components are ignored. SetParent with one argument keeps the
        /// child's world position.
        /// </summary>
        public void AddView(IView view) {
            var v = view as View;
            if (v != null)
                v.transform.SetParent(transform);
        }

        public void RemoveFromHierarchy() {
            transform.SetParent(null);
        }

        /// <summary>
        /// Anchors spanning 0 to 1 with zero offsets make the rect cover its parent exactly.
        /// </summary>
        public void FitToParent() {
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// In UI, the last sibling draws on top, and the first draws beneath the rest.
        /// </summary>
        public void BringForward() {
            rectTransform.SetAsLastSibling();
        }

        public void SendBackward() {
            rectTransform.SetAsFirstSibling();
        }

        public void Unload() { }

        /// <summary>
        /// Does nothing here. Subclasses override it to reapply their state to their graphics.
        /// </summary>
        public virtual void RefreshView() { }

        #endregion
    }
}
