using System;
using Telrevia.DataCraft.Lib.Interfaces;

namespace Telrevia.DataCraft.Lib.Models
{
    /// <summary>
    /// A node field that is not fetched with its node; LoadValue fetches it later by the parent's id.
    /// </summary>
    [Serializable]
    public class DataCraftLazyLoad<T>
    {
        /// <summary>
        /// DCLib.ToNode sets both fields by name through reflection, so their names must not
        /// change.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public INode parent;
        public string propertyName;

        public T Value { get; set; }
    }
}
