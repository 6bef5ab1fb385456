/*
 * Heap element that compares to its own type and stores its heap position.
 */
using System;

namespace MiriNor
{
    public interface IHeapItem<T> : IComparable<T>
    {
        int heapIndex { get; set; }
    }
}
