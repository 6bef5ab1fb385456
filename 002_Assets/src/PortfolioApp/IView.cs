using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>A UI view that can be shown, nested, ordered and unloaded.</summary>
    public interface IView
    {
        bool visible { get; set; }
        float alpha { get; set; }
        bool interactable { get; set; }
        Rect rect { get; }

        void AddView(IView view);
        void RemoveFromHierarchy();
        void FitToParent();
        /// <summary>
        /// BringForward and SendBackward change this view's order among its siblings.
        /// </summary>
        void BringForward();
        void SendBackward();
        void Unload();
    }
}
