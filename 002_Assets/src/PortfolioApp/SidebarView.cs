/*
 * Owns the list of sidebar rows and the single selected row, and exposes the list through IList so
 * callers can index, insert and enumerate rows directly. Add(int, string, string) instantiates the
 * row prefab under the content container and fills in its content. Rows report clicks back through
 * SelectItem, which swaps the selected row and raises onSidebarItemSelected. Do_SetItemSelected
 * and DeselectItem change the selection without raising the event.
 */
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL.PortfolioApp
{
    [SelectionBase]
    public class SidebarView : View, IList<SidebarItemView>
    {
        #region - - - - - - Fields & Properties - - - - - -

        #region > Serialized

        [SerializeField, Required] private SidebarItemView sidebarItemPrefab;
        [SerializeField, Required] private RectTransform sidebarItemsContentContainer;

        /// <summary>
        /// Receives the list index and the tab index passed to SelectItem. Only SelectItem invokes
        /// it.
        /// </summary>
        [SerializeField] private UnityEvent<int, int> onSidebarItemSelected = new UnityEvent<int, int>();

        [SerializeField, ReadOnly] private SidebarItemView selectedSidebarItem;
        /// <summary>
        /// List position is the index every selection method uses. Instantiate with a parent adds
        /// each new row as the container's last child, so list order and sibling order line up
        /// while rows are added only through Add(int, string, string).
        /// </summary>
        [SerializeField, ReadOnly] private List<SidebarItemView> sidebarItems = new List<SidebarItemView>();

        #endregion

        public SidebarItemView SelectedSidebarItem => selectedSidebarItem;

        #endregion

        #region > - - - - - - Base Class Methods - - - - - -

        public override void RefreshView()
        {
            base.RefreshView();
        }

        #endregion

        #region > - - - - - - Public Methods - - - - - -

        /// <summary>
        /// itemIndex is only the number shown on the row, not its list position, which is always
        /// the end of the list.
        /// </summary>
        public SidebarItemView Add(int itemIndex, string theme, string title)
        {
            SidebarItemView sidebarItem = Instantiate(sidebarItemPrefab, sidebarItemsContentContainer);

            sidebarItem.SetContent(itemIndex, theme, title);
            sidebarItems.Add(sidebarItem);

            return sidebarItem;
        }

        /// <summary>
        /// Destroys the rows' GameObjects before emptying the list. The IList Clear below only
        /// empties the list and leaves the rows in the scene.
        /// </summary>
        public void ClearItems()
        {
            foreach (SidebarItemView item in sidebarItems)
            {
                Destroy(item.gameObject);
            }
            sidebarItems.Clear();
        }

        public void SelectItem(int itemIndex, int tabIndex)
        {
            // Indexing throws for an out-of-range itemIndex. Reselecting the current row returns
            // before the event fires, so repeated clicks on one row notify only once.
            if (selectedSidebarItem == sidebarItems[itemIndex]) return;

            Do_SetItemSelected(itemIndex);

            // Notify container
            onSidebarItemSelected.Invoke(itemIndex, tabIndex);
        }

        /// <summary>
        /// Deselects the previous row first, so at most one row shows as selected. No event is
        /// raised.
        /// </summary>
        public void Do_SetItemSelected(int itemIndex)
        {
            // Deselect previous item
            selectedSidebarItem?.SetSelectedState(false);

            // Select new item
            selectedSidebarItem = sidebarItems[itemIndex];
            selectedSidebarItem.SetSelectedState(true);
        }

        [Button("Deselect current item", EButtonEnableMode.Always)]
        public void DeselectItem()
        {
            // Does nothing when no row is selected. Like Do_SetItemSelected, it raises no event.
            if (selectedSidebarItem != null)
            {
                selectedSidebarItem.SetSelectedState(false);
                selectedSidebarItem = null;
            }
        }

        /// <summary>
        /// Only records an existing row. The row is neither reparented nor given content.
        /// </summary>
        public void Add(SidebarItemView item)
        {
            sidebarItems.Add(item);
        }

        [Button("Clear", EButtonEnableMode.Always)]
        public void Clear()
        {
            sidebarItems.Clear();
        }

        public bool Contains(SidebarItemView item)
        {
            return sidebarItems.Contains(item);
        }

        public void CopyTo(SidebarItemView[] array, int arrayIndex)
        {
            sidebarItems.CopyTo(array, arrayIndex);
        }

        public bool Remove(SidebarItemView item)
        {
            return sidebarItems.Remove(item);
        }

        public int Count => sidebarItems.Count;
        public bool IsReadOnly => false;
        
        IEnumerator<SidebarItemView> IEnumerable<SidebarItemView>.GetEnumerator()
        {
            return ((IList<SidebarItemView>)sidebarItems).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IList<SidebarItemView>)sidebarItems).GetEnumerator();
        }

        public int IndexOf(SidebarItemView item)
        {
            return sidebarItems.IndexOf(item);
        }

        public void Insert(int index, SidebarItemView item)
        {
            sidebarItems.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            sidebarItems.RemoveAt(index);
        }

        public SidebarItemView this[int index]
        {
            get => sidebarItems[index];
            // Replaces the list entry only. The replaced row's GameObject stays where it was.
            set => sidebarItems[index] = value;
        }

        #endregion
    }
}
