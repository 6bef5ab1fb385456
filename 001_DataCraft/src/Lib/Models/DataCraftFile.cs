using System;
using Newtonsoft.Json;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib.Interfaces;

namespace Telrevia.DataCraft.Lib.Models
{
    /// <summary>
    /// A file field of a node: Value is the server's reference to the stored file.
    /// </summary>
    [Serializable]
    public class DataCraftFile : NodeFieldTyped<DataCraftFileProperties>
    {
        /// <summary>
        /// Not serialized, so the file and the node that holds it do not refer to each other in
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public INode Node { get; set; }
        /// <summary>
        /// get_parsedValue sets this to true exactly when Value is not null or empty.
        /// </summary>
        public bool HasFile { get; set; }

        /// <summary>
        /// Used for new models and for files missing from a server node, so such properties hold an
        /// object rather than null.
        /// </summary>
        public static DataCraftFile CreateEmpty(INode node, string propertyName)
        {
            return new DataCraftFile()
            {
                Node = node,
                Key = propertyName,
                Value = string.Empty,
                ValueType = "File",
                HasFile = false,
                ExtraProperties = new DataCraftFileProperties()
            };
        }
    }

    /// <summary>
    /// What is known of a stored file: its original name, MIME type and the kind of attachment.
    /// </summary>
    [Serializable]
    public class DataCraftFileProperties
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public DataCraftFileType Type { get; set; }
    }

    /// <summary>
    /// The kind of an attached file (for example "Leerling" for files meant for students).
    /// </summary>
    [Serializable]
    public class DataCraftFileType
    {
        public string Content { get; set; }
    }
}
