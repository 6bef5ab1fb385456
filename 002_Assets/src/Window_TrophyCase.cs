/*
 * Builds a grid of earned unlocks and buffs as trophy listings when the window starts, and
 * switches between that grid and a details panel for one trophy. Listings run from the latest
 * earning day to the earliest. Each listing is wired back to an on_ListingPressed overload that
 * fills the details panel with name, description, game date and icon. Icons come from a serialized
 * table keyed by enum member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_TrophyCase : Window
    {
        /// <summary>
        /// A serialized pair mapping a BuffType or UnlockType member name to the texture shown for
        /// it. The key must match the enum value's ToString exactly.
        /// </summary>
        [System.Serializable]
        private class UnlockIcon
        {
            public string key;
            public Texture2D icon;
        }

        [Header("Trophy Case")]
        [SerializeField] UnlockIcon[] unlockIcons = null;

        [SerializeField] GameObject overviewObject = null;
        [SerializeField] SimpleGridLayoutGroup listingLayout = null;
        [SerializeField] Window_TrophyCase_Listing listingPrefab = null;

        [SerializeField] GameObject detailsObject = null;
        [SerializeField] LocalizationText trophyNameText = null;
        [SerializeField] LocalizationText trophyDescriptionText = null;
        [SerializeField] LocalizationText trophyDateText = null;
        [SerializeField] RawImage trophyImage = null;
        [SerializeField] MH_Interactable detailsCloseButton = null;

        List<Window_TrophyCase_Listing> listings = new List<Window_TrophyCase_Listing>();

        protected override void Awake()
        {
            base.Awake();
            detailsCloseButton.onInteracted.AddListener(on_CloseDetails);
        }

        private void Start()
        {
            do_BuildWindow();
        }

        /// <summary>
        /// Opens the details panel only for an earned unlock; otherwise the window stays as it is.
        /// </summary>
        public void Do_ShowTrophy(UnlockType unlockType)
        {
            if (UnlockManager.Instance.Get_EarnedUnlock(unlockType, out SavedUnlock unlock))
                on_ListingPressed(unlock);
        }

        /// <summary>
        /// A linear search returning the first texture whose key matches, or null when there is no
        /// entry, which leaves the image empty.
        /// </summary>
        private Texture2D get_Icon(string key)
        {
            foreach (UnlockIcon unlockIcon in unlockIcons)
                if (unlockIcon.key == key) return unlockIcon.icon;
            return null;
        }

        private void do_BuildWindow()
        {
            IEnumerable<SavedBuff> earnedBuffs = UnlockManager.Instance.Get_EarnedBuffs();
            IEnumerable<SavedUnlock> earnedUnlocks = UnlockManager.Instance.Get_EarnedUnlocks();

            // Because these start from opposite extremes, when there are no buffs and no unlocks
            // maxDay stays below minDay and the listing loop never runs.
            int maxDay = int.MinValue;
            int minDay = int.MaxValue;

            foreach (SavedBuff buff in earnedBuffs)
            {
                maxDay = Mathf.Max(maxDay, buff.earnedOnDay);
                minDay = Mathf.Min(minDay, buff.earnedOnDay);
            }

            foreach (SavedUnlock unlock in earnedUnlocks)
            {
                maxDay = Mathf.Max(maxDay, unlock.earnedOnDay);
                minDay = Mathf.Min(minDay, unlock.earnedOnDay);
            }

            // Walks days from newest to oldest and, within a day, puts unlocks before buffs. With
            // unlocks on days 5 and 3 and a buff on day 3, the order is unlock 5, unlock 3, buff
            // 3. Both sequences are enumerated again for every day in the range.
            for (int i = maxDay; i >= minDay; i--)
            {
                foreach (SavedUnlock unlock in earnedUnlocks)
                {
                    if (i != unlock.earnedOnDay) continue;
                    do_CreateUnlockListing(unlock);
                }

                foreach (SavedBuff buff in earnedBuffs)
                {
                    if (i != buff.earnedOnDay) continue;
                    do_CreateBuffListing(buff);
                }
            }

            // Column count grows with the children under the grid: up to 15 gives 5 columns, 16 to
            // 18 gives 6, and more gives 7. So 17 listings lay out in 6 columns.
            int count = listingLayout.RectTransform.childCount;
            listingLayout.columnCount = count <= 15 ? 5 : count <= 18 ? 6 : 7;

            listingLayout.BuildLayout();

            on_CloseDetails();
        }

        private void on_CloseDetails()
        {
            overviewObject.SetActive(true);
            detailsObject.SetActive(false);
        }

        private void do_CreateBuffListing(SavedBuff buff)
        {
            // The definition is cached on the saved record because both the listing and the
            // details panel later read its name and description.
            buff.cachedBuff = Buff.Get_Buff(buff.buffType);
            Window_TrophyCase_Listing listing = Instantiate(listingPrefab, listingLayout.RectTransform);
            listings.Add(listing);

            Texture2D icon = get_Icon(buff.buffType.ToString());

            Action onListingPressed = () => { on_ListingPressed(buff); };

            listing.Do_SetListing(buff, icon, onListingPressed);
        }
        private void do_CreateUnlockListing(SavedUnlock unlock)
        {
            unlock.cachedUnlock = Unlock.Get_Unlock(unlock.unlockType);
            Window_TrophyCase_Listing listing = Instantiate(listingPrefab, listingLayout.RectTransform);
            listings.Add(listing);

            Texture2D icon = get_Icon(unlock.unlockType.ToString());

            Action onListingPressed = () => { on_ListingPressed(unlock); };

            listing.Do_SetListing(unlock, icon, onListingPressed);
        }

        /// <summary>
        /// Both overloads fill the same details fields, and the date text is built from the saved
        /// earning day.
        /// </summary>
        private void on_ListingPressed(SavedBuff buff)
        {
            trophyNameText.Do_SetText(buff.cachedBuff.buffName);
            trophyDescriptionText.Do_SetText(buff.cachedBuff.buffDescription);
            GameDate date = new GameDate(buff.earnedOnDay);
            trophyDateText.Do_SetText(date.Get_Text());
            trophyImage.texture = get_Icon(buff.buffType.ToString());

            overviewObject.SetActive(false);
            detailsObject.SetActive(true);
        }

        private void on_ListingPressed(SavedUnlock unlock)
        {
            trophyNameText.Do_SetText(unlock.cachedUnlock.unlockName);
            trophyDescriptionText.Do_SetText(unlock.cachedUnlock.unlockDescription);
            GameDate date = new GameDate(unlock.earnedOnDay);
            trophyDateText.Do_SetText(date.Get_Text());
            trophyImage.texture = get_Icon(unlock.unlockType.ToString());

            overviewObject.SetActive(false);
            detailsObject.SetActive(true);
        }

        #region Editor Helpers
        /// <summary>
        /// An editor context command. It covers every BuffType and UnlockType name except those
        /// equal to UnlockType.NONE or UnlockType.LOCKED. For each one it gathers the existing icon
        /// entry, or a new entry with no texture, into a set, so each entry object is collected
        /// only once.
        /// </summary>
        [ContextMenu("Fix icons")]
        private void do_FixIcons()
        {
            HashSet<UnlockIcon> newUnlockIcons = new HashSet<UnlockIcon>();

            do__(Enum.GetNames(typeof(BuffType)));
            do__(Enum.GetNames(typeof(UnlockType)));

            void do__(IEnumerable<string> names)
            {
                foreach (string name in names)
                {
                    if (name == UnlockType.NONE.ToString() || name == UnlockType.LOCKED.ToString())
                        continue;

                    if (!get_Icon(name, out UnlockIcon icon))
                        icon = new UnlockIcon() { key = name, icon = null };

                    newUnlockIcons.Add(icon);
                }
            }

            // Unlike the class's get_Icon, this local version returns the whole entry, so the
            // existing entry object goes into the set rather than just its texture.
            bool get_Icon(string key, out UnlockIcon icon)
            {
                foreach (UnlockIcon unlockIcon in unlockIcons)
                {
                    if (unlockIcon.key == key)
                    {
                        icon = unlockIcon;
                        return true;
                    }
                }

                icon = null;
                return false;
            }
        }
        #endregion
    }
}
