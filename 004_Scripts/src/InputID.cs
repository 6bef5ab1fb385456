/*
 * Identifies one pointer as an enhanced-touch id, the mouse button (-1) or a Null value (-2), and
 * reads its screen position and pressed state live from the Input System. Equality treats Null as
 * equal to nothing, not even another Null, and the operators follow Equals.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.Utilities;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;

namespace MiriNor
{
    public struct InputID : System.IEquatable<InputID>
    {
        private const int mouseButtonID = -1;
        private const int nullID = -2;
        private int inputID;

        /// <summary>
        /// Passing -1 or -2 yields the mouse or Null identity.
        /// </summary>
        public InputID( int touchID )
        {
            this.inputID = touchID;
        }

        public static InputID Null
        {
            get { return new InputID( nullID ); }
        }

        public static InputID MouseButton
        {
            get { return new InputID( mouseButtonID ); }
        }

        public bool Equals( InputID other )
        {
            // A Null on the left returns false before comparing. A Null on the right fails because
            // -2 matches no other id.
            if ( inputID == nullID )
                return false;

            return inputID == other.inputID;
        }

        public override bool Equals( object obj )
        {
            if ( obj is InputID )
            {
                InputID other = ( InputID )obj;
                return Equals( other );
            }

            return false;
        }

        public override int GetHashCode()
        {
            return inputID.GetHashCode();
        }

        public static bool operator ==( InputID left, InputID right )
        {
            return left.Equals( right );
        }

        public static bool operator !=( InputID left, InputID right )
        {
            return !left.Equals( right );
        }

        public override string ToString()
        {
            if ( inputID == nullID )
                return "Touch: NULL";
            if ( inputID == mouseButtonID )
                return "Touch: Mouse";

            return $"Touch: {inputID}";
        }

        /// <summary>
        /// The mouse reads the current mouse position. A touch id is looked up among active
        /// touches, and if none matches it logs an error and returns zero.
        /// </summary>
        public Vector2 Get_ScreenPosition()
        {
            if ( inputID == nullID )
                return Vector2.zero;

            if ( inputID == mouseButtonID )
                return Mouse.current.position.value;

            foreach ( var touch in Touch.activeTouches )
            {
                if ( touch.touchId == inputID )
                    return touch.screenPosition;
            }

            Debug.LogError( "Should not be able to get here.." );
            return Vector2.zero;
        }

        /// <summary>
        /// A touch counts as down only in Began, Stationary or Moved. An ended, cancelled or
        /// missing touch gives false.
        /// </summary>
        public bool Get_IsDown()
        {
            if ( inputID == nullID )
                return false;

            if ( inputID == mouseButtonID )
                return Mouse.current.leftButton.isPressed;

            foreach ( var touch in Touch.activeTouches )
            {
                if ( touch.touchId == inputID )
                    return ( touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved );
            }

            return false;
        }
    }
}
