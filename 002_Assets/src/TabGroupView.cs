/*
 * Keeps one tab of its list selected. SelectTab deselects the previous TabView, selects the new
 * one and raises onTabSelected with its index. TabView clicks call in with their sibling index.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class TabGroupView : PortfolioApp.View
    {
        // Events
        [SerializeField] private UnityEvent<int> onTabSelected = new UnityEvent<int>();

        // Private
        [BoxGroup("References")][SerializeField][Required] private RectTransform tabBar;

        [SerializeField] private List<TabView> tabs = new List<TabView>();
        [SerializeField][ReadOnly] private TabView selectedTab;

        /// <summary>
        /// This is static, so the remembered index is shared by every TabGroupView and outlives any
        /// one of them. SelectTab() with no argument reapplies it.
        /// </summary>
        public static int selectedTabIndex { get; private set; }

        // ==========================================================================================
        // OVERRIDES
        // ==========================================================================================

        public override void RefreshView()
        {
            base.RefreshView();
        }

        public void SelectTab()
        {
            SelectTab(selectedTabIndex);
        }

        // Methods
        public void SelectTab(int tabIndex)
        {
            // Reselecting the current tab returns early, so no event fires. An index outside tabs
            // throws.
            if (selectedTab == tabs[tabIndex])
                return;

            selectedTabIndex = tabIndex;

            selectedTab?.SetSelectedState(false);
            selectedTab = tabs[tabIndex];
            selectedTab.SetSelectedState(true);

            onTabSelected.Invoke(tabIndex);
        }
    }
}
