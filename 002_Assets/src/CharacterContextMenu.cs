/*
 * Shows a radial menu for a character, with dialogue, info, upgrades and follow actions. Opening
 * it closes the other three context menus. Every action first runs the follow handler, which
 * closes the menu and points the camera at the character model, before it opens its own window.
 * Closing through the close button also stops the camera from following.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class CharacterContextMenu : RadialContextMenu<CharacterContextMenu>
    {
        [Header("Character Context Menu")]
        [SerializeField] private RadialContextMenuButton dialogueButton;
        [SerializeField] private RadialContextMenuButton infoButton;
        [SerializeField] private RadialContextMenuButton upgradesButton;
        [SerializeField] private RadialContextMenuButton followButton;

        private CharacterInstance character;

        protected override void Awake()
        {
            base.Awake();
            dialogueButton.Do_Subscribe(on_DialogueButton);
            infoButton.Do_Subscribe(on_InfoButton);
            upgradesButton.Do_Subscribe(on_UpgradesButton);
            followButton.Do_Subscribe(on_FollowButton);
        }

        public void Do_ShowContextMenu(CharacterInstance character)
        {
            // Tapping the same character while its menu is already open does nothing, so the menu
            // is not rebuilt.
            if (character == this.character && gameObject.activeSelf)
                return;

            BuildingContextMenu.Instance.Do_CloseUI();
            DogContextMenu.Instance.Do_CloseUI();
            HorseContextMenu.Instance.Do_CloseUI();
            this.character = character;

            float? minZoomPercentage = null;
            // Zoom is raised to at least 0.8 only when it is below that; otherwise no minimum is
            // passed.
            if (CameraControls.Instance.Get_ZoomPercentage() < 0.8f)
                minZoomPercentage = 0.8f;

            do_ShowContextMenu(character.CharacterModel.transform, minZoomPercentage);
        }

        protected override void do_EnableContextButtons()
        {
            dialogueButton.Do_Enable();

            // Dialogue and follow are always offered; info and upgrades depend on the character.
            if (character.Get_HasInfoWindow())
                infoButton.Do_Enable();

            if (character.Get_CanOpenUnlocksWindow())
                upgradesButton.Do_Enable();

            followButton.Do_Enable();
        }

        private void on_DialogueButton()
        {
            on_FollowButton();
            // The dialogue is skipped when the character model is inactive, even though the camera
            // has already been pointed at it.
            if (!character.CharacterModel.gameObject.activeSelf)
                return;

            character.Do_OpenCasualDialogue();
        }
        private void on_InfoButton()
        {
            on_FollowButton();
            character.Do_OpenInfoWindow();
        }
        private void on_UpgradesButton()
        {
            on_FollowButton();
            character.Do_OpenUpgradeWindow();
        }
        private void on_FollowButton()
        {
            Do_CloseUI();
            CameraControls.Instance.Do_LookAtTransform(character.CharacterModel.transform);
        }

        protected override void on_CloseButton()
        {
            CameraControls.Instance.Do_StopLooking();
            base.on_CloseButton();
        }
    }
}
