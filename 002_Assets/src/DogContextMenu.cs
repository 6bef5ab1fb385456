/*
 * Shows a two-button menu for a dog: pet and follow. Opening it closes the other context menus and
 * starts a background loop that turns the dog's model toward the camera, repeating whenever the
 * camera rotation changes. Closing the menu cancels that loop and restarts the dog's behaviour. A
 * second tap on the same dog while the menu is open pets the dog instead of reopening the menu.
 */
using MiriNor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class DogContextMenu : RadialContextMenu<DogContextMenu>
    {
        [Header("DogContextMenu")]
        [SerializeField] private RadialContextMenuButton petButton;
        [SerializeField] private RadialContextMenuButton followButton;

        private CharacterInstance_Dog dog;

        protected override void Awake()
        {
            base.Awake();
            petButton.  Do_Subscribe(on_PetButton);
            followButton.Do_Subscribe(on_FollowButton);
        }

        public void Do_ShowContextMenu(CharacterInstance_Dog dog)
        {
            if (dog == this.dog && gameObject.activeSelf)
            {
                on_PetButton();
                return;
            }

            BuildingContextMenu.Instance.Do_CloseUI();
            CharacterContextMenu.Instance.Do_CloseUI();
            HorseContextMenu.Instance.Do_CloseUI();
            this.dog = dog;

            do_TrackCameraRotation();
            // The dog menu always asks for a minimum zoom of 1.
            do_ShowContextMenu(dog.CharacterModel.transform, 1f);
        }
        public override void Do_CloseUI()
        {
            // Cancelling here ends the look-at loop at its next check, which comes after each
            // await.
            cancelTrackCameraRotation.Do_Cancel();

            // dog is null until a dog menu has been shown once.
            if (dog != null)
                dog.Do_StartBehaviour();

            base.Do_CloseUI();
        }

        protected override void do_EnableContextButtons()
        {
            petButton.Do_Enable();
            followButton.Do_Enable();
        }

        /// <summary>
        /// Each run cancels the previous run's token and keeps its own in a local variable, so an
        /// older loop still sees its own cancelled token after the field is replaced. After a 2
        /// second delay it turns the dog to the camera. It then polls every 2 seconds until the
        /// rotation differs from the last value, and turns the dog again.
        /// </summary>
        private async void do_TrackCameraRotation()
        {
            cancelTrackCameraRotation.Do_Cancel();
            cancelTrackCameraRotation = new AwaitableCancelToken();
            AwaitableCancelToken cancelToken = cancelTrackCameraRotation;

            int newRotation;
            int oldRotation = CameraControls.Instance.Get_CameraRotation();

            await Awaitable.WaitForSecondsAsync(2f);
            // Do infinity loop, of track camera forward and camera rotation.
            while (true)
            {
                await dog.CharacterModel.Do_LookAtCamera();
                if (cancelToken.Get_IsCancelled())
                    return;

                do
                {
                    await Awaitable.WaitForSecondsAsync(2);
                    if (cancelToken.Get_IsCancelled())
                        return;

                    newRotation = CameraControls.Instance.Get_CameraRotation();
                } while (oldRotation == newRotation);
                oldRotation = newRotation;
            }
        }

        protected override void on_CloseButton()
        {
            // Done with DogContextMenu, stop looking at camera.
            CameraControls.Instance.Do_StopLooking();
            base.on_CloseButton();
        }

        /// <summary>
        /// Plays the begging action, then the hearts one second later; this handler leaves the menu
        /// open.
        /// </summary>
        private async void on_PetButton()
        {
            dog.DogModel.Do_PlayDogAction(CharacterModel_Dog.ActionType.Beg);
            await Awaitable.WaitForSecondsAsync(1);
            dog.DogModel.Particles.Do_PlayHearts();
        }
        private void on_FollowButton()
        {
            Do_CloseUI();
            CameraControls.Instance.Do_LookAtTransform(dog.CharacterModel.transform);
        }



        /// <summary>
        /// Created at once so the first Do_Cancel call, from Do_CloseUI or do_TrackCameraRotation,
        /// has a token to act on.
        /// </summary>
        private AwaitableCancelToken cancelTrackCameraRotation = new();
    }
}
