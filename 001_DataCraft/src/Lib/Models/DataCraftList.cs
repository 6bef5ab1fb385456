using System;
using System.Collections.Generic;

namespace Telrevia.DataCraft.Lib.Models
{
    /// <summary>
    /// A list field of a node: all values stored under one key.
    /// </summary>
    [Serializable]
    public class DataCraftList<T> : List<T>
    {
    }
}
