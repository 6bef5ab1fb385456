/*
 * A singleton UI button that toggles the wall state when pressed and shows a sprite for the
 * current state. It starts hidden and becomes visible only through its action token keeper's
 * callback.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class WallStateButton : Singleton<WallStateButton>
    {
        [SerializeField] private MH_Button button;
        [SerializeField] private Image image;

        [SerializeField] private Sprite[] stateSprites;

        public ActionTokenKeeper showButtonTokens { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // Add listener
            WallState.onStateChange.AddListener(do_SetSprite);
            button.onInteracted.AddListener(on_ButtonPressed);
            showButtonTokens = new ActionTokenKeeper(on_ShowButton);

            // Init. state
            gameObject.SetActive(false);
            // Syncs the sprite with the current state, since the listener only fires on later
            // changes.
            do_SetSprite(WallState.state);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            WallState.onStateChange.RemoveListener(do_SetSprite);
        }

        private void do_SetSprite(WallState.Value state)
        {
            int toInt = (int)state;
            // stateSprites is indexed by the enum value, so it needs an entry for each state that
            // can be set.
            image.sprite = stateSprites[toInt];
        }

        private void on_ShowButton(bool showButton)
        {
            gameObject.SetActive(showButton);
        }

        private void on_ButtonPressed()
        {
            WallState.Do_ToggleWallState();
        }
    }
}
