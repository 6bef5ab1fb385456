/*
 * Shows a dog's name and offers two actions, each of which closes the window first: point the
 * camera at the dog's model, or run the dog's beg action.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Dog : Window
    {
        [Header("Dog window")]
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private MH_Button followButton;
        [SerializeField] private MH_Button begButton;

        private CharacterInstance_Dog dog;

        protected override void Awake()
        {
            base.Awake();
            followButton.onInteracted.AddListener(on_FollowButton);
            begButton.onInteracted.AddListener(on_PlayBeg);
        }

        public void Do_SetWindow(CharacterInstance_Dog dog)
        {
            this.dog = dog;
            nameText.text = dog.CharacterIdentity.CharacterName;
        }

        private void on_FollowButton()
        {
            do_Close();
            // Uses a zoom of 1 here, compared with 0.8 in the employee window.
            CameraControls.Instance.Do_LookAtTransform(dog.CharacterModel.transform, zoomPercentage: 1f);
        }

        private void on_PlayBeg()
        {
            do_Close();
            dog.Do_PlayBeg();
        }
    }
}
