using System.Collections.Generic;

namespace Telrevia.DataCraft.Events.Shared.Models
{
    /// <summary>
    /// One change in an event or seed: a field value (Key, Type, Value) or, with Relation set, a relation to the node
    /// Relation/Value whose own changes are in RelationValues. Mode says how the value joins what is stored.
    /// </summary>
    public class DataCraftEventValue
    {
        public string Key { get; set; }
        /// <summary>
        /// One of DCLib's type names: File, NodeRelation, Boolean, Number, DateTime, String or
        /// Json.
        /// </summary>
        public string Type { get; set; }
        public string Value { get; set; }
        public string Relation { get; set; }
        /// <summary>
        /// This is filled only while the update depth allows. Otherwise it stays null and only the
        /// relation itself is sent.
        /// </summary>
        public IEnumerable<DataCraftEventValue> RelationValues { get; set; }
        /// <summary>
        /// Defaults to Set, the first member of ValueMode.
        /// </summary>
        public ValueMode Mode { get; set; }
    }

    public enum ValueMode
    {
        /// <summary>Replaces every value stored under the key.</summary>
        Set,
        /// <summary>Adds the value to those stored under the key.</summary>
        Append,
        /// <summary>Removes the stored value equal to the value (all of the key when the value is empty).</summary>
        Remove,
        /// <summary>Removes every value stored under the key.</summary>
        DeleteAll
    }

    /// <summary>
    /// A free-form JSON object stored as one field value.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
    }
}
