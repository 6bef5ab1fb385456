/*
 * Holds the per-node state that an A*-style search reads and writes. Each node is keyed by a grid
 * or graph identifier, and nodes are ordered for a heap by total cost.
 */
using System;

namespace MiriNor
{
	public abstract class PathNode<TKey, T> :
        IHeapItem<T>
		where T : PathNode<TKey, T>
	{
		public TKey key;

		public bool isWalkable;
		public bool isClosed;

		public float gCost;
		public float hCost;

		public T parent;

		public float fCost => gCost + hCost;

        public int heapIndex { get; set; }

		public PathNode(TKey key)
        {
            this.key = key;

            isWalkable = true;
            isClosed = false;

            gCost = 0;
            hCost = 0;

            heapIndex = 0;
            parent = null;
        }

        public abstract float Get_Distance(T other);

		public virtual void Do_ResetNode()
        {
            gCost = 0;
            hCost = 0;

            isClosed = false;
        }

		public virtual int CompareTo(T other)
        {
            // The comparison is reversed: a node with lower fCost compares as greater, so this at
            // 10 against other at 12 gives 1. Equal fCost falls back to the lower hCost.
            if (other.fCost != fCost) return other.fCost.CompareTo(fCost);

            return other.hCost.CompareTo(hCost);
        }
	}
}
