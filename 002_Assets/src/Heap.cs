/*
 * A fixed-capacity binary heap stored in an array, used as a priority queue where the item that
 * compares greatest sits at index 0. Each item stores its own array slot in heapIndex, which
 * Do_Add, the sift methods and do_Swap keep in step, so Get_Contains and Do_UpdateItem find it
 * without searching.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
//===============================================================================================//
	public interface IHeapItem<T> : System.IComparable<T>
	{
		/// <summary>
		/// Kept equal to the item's slot in the array by the heap.
		/// </summary>
		int heapIndex { get; set; }
	}

	public class Heap<T> where T : IHeapItem<T>
	{
		T[] items;
		int currentItemCount;

		public Heap(int maxHeapSize)
		{
			items = new T[maxHeapSize];
		}

		public bool Get_Contains(T item)
		{
			return Equals(items[item.heapIndex], item);
		}

		public int Get_Count()
		{
			return currentItemCount;
		}

		public void Do_Add(T item)
		{
			// The item is placed at the end and sifted up before the count grows. The
			// constructor's capacity is never enlarged.
			item.heapIndex = currentItemCount;
			items[currentItemCount] = item;
			do_SortUp(item);
			currentItemCount++;
		}

		public T Do_RemoveFirst()
		{
			T item = items[0];
			currentItemCount--;
			// The last item fills the root and sinks back down.
			items[0] = items[currentItemCount];
			items[0].heapIndex = 0;
			do_SortDown(items[0]);
			return item;
		}

		public T Do_PeekFirst()
		{
			return items[0];
		}

		public void Do_UpdateItem(T item) {
			// Only sifts toward the root, so it suits changes that make an item compare greater.
			do_SortUp(item);
		}

		public void Do_Iterate(System.Action<T> onIterate)
		{
			for (int i = 0; i < currentItemCount; i++)
			{
				onIterate.Invoke(items[i]);
			}
		}

		void do_SortUp(T item) {
			while (true)
			{
				// For the root, (0 - 1) / 2 truncates to 0, so the root is compared with itself.
				int parentIndex = (item.heapIndex - 1)/2;
				T parentItem = items[parentIndex];

				if (item.CompareTo(parentItem) <= 0) break;
				
				do_Swap(item, parentItem);
			}
		}
		
		void do_SortDown(T item) {
			while (true) {
				int childIndexLeft = item.heapIndex * 2 + 1;
				int childIndexRight = item.heapIndex * 2 + 2;
				if (childIndexLeft >= currentItemCount) break;

				int swapIndex = childIndexLeft;
				if (childIndexRight < currentItemCount && items[childIndexLeft].CompareTo(items[childIndexRight]) < 0)
				{
					swapIndex = childIndexRight;
				}

				if (item.CompareTo(items[swapIndex]) >= 0) break;
				
				do_Swap(item, items[swapIndex]);
			}
		}

		void do_Swap(T itemA, T itemB) {
			items[itemA.heapIndex] = itemB;
			items[itemB.heapIndex] = itemA;
			int itemAIndex = itemA.heapIndex;
			itemA.heapIndex = itemB.heapIndex;
			itemB.heapIndex = itemAIndex;
		}
	}
}
