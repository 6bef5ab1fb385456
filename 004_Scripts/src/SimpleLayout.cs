/*
 * Derived layouts call this BuildLayout first and then read children and childCount, which are
 * rebuilt on every call; the overridable SetNoChildrenSize sets the layout's sizeDelta to zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Base of the simple layouts: collects the active child RectTransforms; subclasses place them in BuildLayout.
    /// </summary>
    public abstract class SimpleLayout : MonoBehaviour
    {
        /// <summary>
        /// Caches the cast on first use; the cast throws if the transform is not a RectTransform.
        /// </summary>
        public RectTransform RectTransform => rectTransform != null ? rectTransform : rectTransform = (RectTransform)transform;

        protected List<RectTransform> children = new List<RectTransform>();
        protected int childCount;
        private RectTransform rectTransform;

        public virtual void BuildLayout()
        {
            children.Clear();
            for (int i = 0; i < RectTransform.childCount; i++)
            {
                // Uses activeSelf, so children count even while the layout itself is inactive.
                if (RectTransform.GetChild(i) is RectTransform child && child.gameObject.activeSelf)
                {
                    children.Add(child);
                }
            }
            childCount = children.Count;
        }

        protected virtual void SetNoChildrenSize()
        {
            RectTransform.sizeDelta = Vector2.zero;
        }
    }
}
