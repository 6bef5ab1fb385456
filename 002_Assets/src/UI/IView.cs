/*
 * Contract generic over its own view type and window type, so Add accepts only TView children and
 * Window is typed as TWindow. It combines presenting and dismissing with layout and visibility
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace SELTAVEL.UI
{
    /// <summary>A UIKit view of type TView that lives in a window of type TWindow.</summary>
    public interface IView<TView, TWindow>
    {
        float Depth { get; set; }
        UIController RootViewController { get; set; }
        /// <summary>
        /// Both parameters are optional, so callers may pass neither animation nor callback.
        /// </summary>
        void Dismiss(bool animated = false, Action compoletion = null);
        void Present(bool animated = false, Action compoletion = null);

        float Alpha { get; set; }
        bool Interactable { get; set; }
        Rect Rect { get; set; }
        ITransform Transform { get; set; }
        bool Visible { get; set; }
        TWindow Window { get; set; }

        void Add(TView view);
        void BringToFront();
        void SendToBack();
        void Unload();
    }
}
