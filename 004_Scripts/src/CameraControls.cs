/*
 * Gives CameraControlsT a concrete subclass parameterized with itself, adding no members.
 */
namespace MiriNor
{
    public class CameraControls : CameraControlsT<CameraControls>
    {
        public CameraControls() : base() { }
    }
}
