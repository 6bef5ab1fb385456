/*
 * Presents the purchasable unlock tiers side by side and handles buying unlocks with talent
 * points. Tiers show either all at once or three at a time with previous/next paging. Start
 * creates and height-matches the tier columns, refreshes their states, then restores the saved
 * show-all preference and a starting page based on the player's level. A purchase refreshes the
 * tiers and may trigger one level-up once all required unlocks of the tier at the current level
 * are owned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_Unlocks : Window
    {
        private const string showTiersPrefKey = "unlocks_showalltiers";
        /// <summary>
        /// The number of tiers visible at once when not showing all tiers.
        /// </summary>
        private const int displayCount = 3;

        [Header("Unlocks")]
        [SerializeField] private SimpleHorizontalLayoutGroup tierLayout = null;
        [SerializeField] private Window_Unlocks_Tier tierPrefab = null;
        [SerializeField] private LocalizationText levelText = null;
        [SerializeField] private MH_Interactable previousTierButton = null;
        [SerializeField] private MH_Interactable nextTierButton = null;
        [SerializeField] private MH_Interactable showSmallButton = null;
        [SerializeField] private MH_Interactable showBigButton = null;
        [SerializeField] private SimpleLayout buttonLayout = null;

        private bool showAllTiers;
        private int currentTierIndex;

        private List<Window_Unlocks_Tier> unlockTiers = new List<Window_Unlocks_Tier>();

        private ActionToken talentPointsToken;
        private ActionToken levelToken;

        protected override void Awake()
        {
            base.Awake();
            previousTierButton.onInteracted.AddListener(on_PreviousTier);
            nextTierButton.onInteracted.AddListener(on_NextTier);
            showSmallButton.onInteracted.AddListener(on_ShowSmall);
            showBigButton.onInteracted.AddListener(on_ShowBig);
        }

        private void Start()
        {
            // do_CheckPrefs must run after do_CreateTiers because it reads the tier count and each
            // tier's MinimumLevel.
            do_CreateTiers();
            do_CheckState();
            do_CheckPrefs();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Tokens are taken on enable and returned on disable, so these resource-display
            // requests last only while the window is active.
            ResourceUI.Instance.showTalentPointsTokens.Do_RefreshToken(ref talentPointsToken);
            ResourceUI.Instance.showLevelTokens.Do_RefreshToken(ref levelToken);
        }

        private void OnDisable()
        {
            ActionToken.Do_Return(ref talentPointsToken);
            ActionToken.Do_Return(ref levelToken);
        }

        private void do_CreateTiers()
        {
            IEnumerable<UnlockTier> unlockTiers = Unlock.Get_PurchaseableUnlocks();
            // Recycler.MatchCount sizes the list to one column per purchasable tier, and each
            // column gets its data by index. Every column is then padded to the tallest one's
            // height.
            Recycler.MatchCount(unlockTiers.Count(), ref this.unlockTiers, tierPrefab, tierLayout.RectTransform);

            for (int i = 0; i < this.unlockTiers.Count; i++)
                this.unlockTiers[i].Do_SetTier(unlockTiers.ElementAt(i), on_ButtonPressed);

            float maxHeight = 0;
            foreach (Window_Unlocks_Tier tier in this.unlockTiers)
                maxHeight = Mathf.Max(maxHeight, tier.Get_LayoutHeight());

            foreach (Window_Unlocks_Tier tier in this.unlockTiers)
                tier.Do_MatchHeight(maxHeight);

            tierLayout.BuildLayout();
        }

        private void do_CheckState()
        {
            int level = LevelManager.Instance.Get_Level();
            levelText.Do_SetText(new LocString("Localization", "[LEVEL_X]", level.ToString()));

            foreach (Window_Unlocks_Tier unlockTier in unlockTiers)
                unlockTier.Do_CheckState();
        }

        private void do_CheckPrefs()
        {
            showAllTiers = LogicManager.Instance.Get_SavedFlag(showTiersPrefKey, false);
            currentTierIndex = 0;

            int level = LevelManager.Instance.Get_Level();
            // The start page is the number of leading tiers whose minimum level is below the
            // player's level, clamped so that a full page of three fits. With minimum levels 1, 3,
            // 5, 7, 9 and level 6, the loop stops at 7 with index 3, and the clamp to 5 - 3 = 2
            // shows tiers 2 to 4.
            foreach (Window_Unlocks_Tier unlockTier in unlockTiers)
            {
                if (level <= unlockTier.MinimumLevel)
                    break;
                currentTierIndex++;
            }
            currentTierIndex = Mathf.Min(currentTierIndex, Mathf.Max(0, unlockTiers.Count - displayCount));

            do_SetTiers();
        }

        private void do_CheckLevelUp()
        {
            int level = LevelManager.Instance.Get_Level();
            // Only the first tier whose minimum level equals the current level is checked, so one
            // purchase raises the level by at most one step. The IsUnlocked flags read here come
            // from the preceding do_CheckState.
            foreach (Window_Unlocks_Tier unlockTier in unlockTiers)
            {
                if (unlockTier.MinimumLevel != level)
                    continue;

                if (!unlockTier.Get_HasUnlockedAllRequired())
                    return;

                LevelManager.Instance.Do_LevelUp();
                do_CheckState();
                break;
            }
        }

        private void do_SetTiers()
        {
            for (int i = 0; i < unlockTiers.Count; i++)
            {
                // In paged mode only indexes currentTierIndex through currentTierIndex + 2 are
                // active, and only active tiers are refreshed.
                bool enable = showAllTiers || (i >= currentTierIndex && i < currentTierIndex + displayCount);

                unlockTiers[i].gameObject.SetActive(enable);
                if (enable) unlockTiers[i].Do_CheckState();
            }

            tierLayout.padding.left = showAllTiers ? 32 : 80;
            tierLayout.padding.right = tierLayout.padding.left;
            tierLayout.BuildLayout();

            // enableLeft governs the next button, which stays visible while tiers remain beyond
            // the current page. The previous button needs an index above 0.
            bool enableLeft = currentTierIndex < unlockTiers.Count - displayCount;
            nextTierButton.gameObject.SetActive(!showAllTiers && enableLeft);

            bool enableRight = currentTierIndex > 0;
            previousTierButton.gameObject.SetActive(!showAllTiers && enableRight);

            showBigButton.gameObject.SetActive(!showAllTiers);
            showSmallButton.gameObject.SetActive(showAllTiers);
            buttonLayout.BuildLayout();
        }

        private void on_ButtonPressed(Unlock unlock)
        {
            // Presses on owned unlocks are ignored, which matters because a button's input stays
            // enabled after purchase.
            if (UnlockManager.Instance.Get_HasUnlock(unlock.unlockType))
                return;

            int cost = unlock.tokenCost;

            if (cost > UnlockManager.Instance.TalentPoints)
            {
                Window_Popup.Show(new LocString("Localization_Windows", "[WIN_UNLOCKS_BROKE]"), false);
                return;
            }

            // A cost of exactly 1 uses the singular popup text; any other cost uses the plural
            // one.
            string popupKey = cost == 1 ? "[WIN_UNLOCKS_BUY_SINGLE]" : "[WIN_UNLOCKS_BUY_PLURAL]";

            Window_Popup.Show(new LocString("Localization_Windows", popupKey, unlock.unlockName.key, cost.ToString()),
                () =>
                {
                    // Nothing is refreshed if the purchase fails. On success, state is refreshed
                    // before the level-up check so the required flags are current.
                    if (!UnlockManager.Instance.Do_BuyUnlock(unlock))
                        return;

                    do_CheckState();
                    do_CheckLevelUp();
                }
            );
        }

        private void on_PreviousTier()
        {
            if (currentTierIndex <= 0)
                return;

            currentTierIndex--;
            do_SetTiers();
        }

        private void on_NextTier()
        {
            // Uses the same bound as the next button: the last page starts at the tier count minus
            // three.
            if (currentTierIndex >= unlockTiers.Count - displayCount)
                return;

            currentTierIndex++;
            do_SetTiers();
        }

        private void on_ShowSmall()
        {
            showAllTiers = false;
            // The choice is saved as a flag so do_CheckPrefs restores it the next time the window
            // starts.
            LogicManager.Instance.Do_SaveFlag(showTiersPrefKey, showAllTiers);
            do_SetTiers();
        }

        private void on_ShowBig()
        {
            showAllTiers = true;
            LogicManager.Instance.Do_SaveFlag(showTiersPrefKey, showAllTiers);
            do_SetTiers();
        }
    }
}
