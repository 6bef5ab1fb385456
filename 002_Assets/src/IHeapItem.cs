/*
 * Heap element contract: comparable, and storing its own position in the heap.
 */
using System;
using UnityEngine;

namespace SELTAVEL
{
    public interface IHeapItem<T> : IComparable<T>
    {
        int heapIndex { get; set; }
    }
}
