/*
 * One trophy grid cell. Do_SetListing shows the icon and the name from the record's cached
 * definition and stores the press callback, which the button invokes through on_Interacted.
 */
using System;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_TrophyCase_Listing : MonoBehaviour
    {
        [SerializeField] RawImage rawImage = null;
        [SerializeField] LocalizationText nameText = null;
        [SerializeField] MH_Interactable button = null;
        Action onListingPressed;

        private void Awake()
        {
            button.onInteracted.AddListener(on_Interacted);
        }

        /// <summary>
        /// cachedBuff must already be set, as Window_TrophyCase does just before calling this; the
        /// same holds for cachedUnlock in the other overload.
        /// </summary>
        public void Do_SetListing(SavedBuff buff, Texture2D icon, Action onListingPressed)
        {
            this.onListingPressed = onListingPressed;
            rawImage.texture = icon;
            nameText.Do_SetText(buff.cachedBuff.buffName);
        }

        public void Do_SetListing(SavedUnlock unlock, Texture2D icon, Action onListingPressed)
        {
            this.onListingPressed = onListingPressed;
            rawImage.texture = icon;
            nameText.Do_SetText(unlock.cachedUnlock.unlockName);
        }

        private void on_Interacted()
        {
            onListingPressed?.Invoke();
        }
    }
}
