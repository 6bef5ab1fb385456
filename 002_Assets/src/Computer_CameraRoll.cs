/*
 * Camera roll screen with no state of its own. Each show asks the CameraRollController singleton
 * to load its view, and hiding runs an empty dispose step before the base hide.
 */
namespace SELTAVEL
{
    public class Computer_CameraRoll : Computer_Screen
    {
        private void do_BuildCameraRoll()
        {
            SingletonMonoBehaviour<CameraRollController>.Instance.LoadViewAsync();
        }

        private void do_DisposeCameraRoll()
        {
        }

        protected override void on_BeforeShow()
        {
            base.on_BeforeShow();

            do_BuildCameraRoll();
        }

        protected override void on_BeforeHide()
        {
            do_DisposeCameraRoll();

            base.on_BeforeHide();
        }
    }
}
