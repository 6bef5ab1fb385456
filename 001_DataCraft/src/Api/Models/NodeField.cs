namespace Telrevia.DataCraft.Api.Models
{
    /// <summary>
    /// One stored value of a node as the server sends it. A list field comes as several NodeFields with the same key.
    /// ExtraProperties is the field's extra data (for files a JSON text with the file name and content type).
    /// </summary>
    public class NodeField
    {
        /// <summary>
        /// Matched to model property names without regard to case.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
        /// <summary>
        /// For relation fields, this holds the node definition name of the related node.
        /// </summary>
        public string Relation { get; set; }
        public object ExtraProperties { get; set; }
    }

    /// <summary>
    /// A node field whose extra properties are read into TProps.
    /// </summary>
    public class NodeFieldTyped<TProps> : NodeField
    {
        /// <summary>
        /// This hides the base property, so code holding the object as a NodeField sees the
        /// object-typed base value, not this one.
        /// </summary>
        public new TProps ExtraProperties { get; set; }
    }
}
