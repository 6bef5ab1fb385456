using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Receives the input that reaches no touchable (drag, zoom, keyboard), e.g. the camera.
    /// </summary>
    public interface IDefaultInput
    {
        /// <summary>
        /// Receives the old and new phase on every change, including changes to and from DISABLED.
        /// </summary>
        void On_InputPhaseChanged(InputManager.InputPhase oldPhase, InputManager.InputPhase newPhase);
        void On_InputTouchDrag(Vector2 delta);
        void On_InputKeyboardDrag(Vector2 delta);
        void On_InputTouchZoom(float delta);
        void On_InputStepZoom(int delta);
        void Do_ClearMomentum();
    }
}
