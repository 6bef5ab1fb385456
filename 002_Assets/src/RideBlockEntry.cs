using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL 
{
    public class RideBlockEntry<T>
    {
        public T entry;
        public int blockCapacity;   //Not every entry can always ride in a block, this is the max amount of blocks it can be in
        /// <summary>
        /// Indices of the blocks this entry is in. Its count is not checked against blockCapacity
        /// here.
        /// </summary>
        public List<int> blocks;

        // METHODS - CONSTRUCTORS
        public RideBlockEntry(T entry, int blockCapacity)
        {
            this.entry = entry;
            this.blockCapacity = blockCapacity;
            blocks = new List<int>();
        }
    }
}
