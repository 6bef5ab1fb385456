/*
 * When pressed, eases the camera to look at the character's model and opens a rider customer
 * window filled with this customer's data.
 */
using MiriNor;

namespace SELTAVEL
{
    public class CharacterInstance_Customer_Rider : CharacterInstance_Customer {
        public override void On_Pressed() {
            Singleton<CameraControls>.Instance.Do_LookAtTransform(
                this.CharacterModel.transform,
                0.8f,
                1f,
                EaseType.SinInOut,
                CalculateType.Absolute,
                null,
                true
            );

            Singleton<WindowManager>.Instance.Do_AddWindow<Window_Customer_Rider>(false).Do_SetWindow(customer);
        }
    }
}
