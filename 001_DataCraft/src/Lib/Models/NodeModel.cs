using System;
using System.Reflection;
using Telrevia.DataCraft.Lib.Interfaces;

namespace Telrevia.DataCraft.Lib.Models
{
    /// <summary>
    /// Base class of the app's node models: identity plus the scope the node is stored in.
    /// Every other public read/write property is a field of the node (see DCLib).
    /// </summary>
    [Serializable]
    public class NodeModel : INode
    {
        public int Id { get; set; }
        public string AppIdentifier { get; set; }
        public DataCraftScopes Scope { get; set; }
        public string ScopeId { get; set; }

        /// <summary>
        /// A new node starts with an empty file field for every DataCraftFile and an empty list for every DataCraftList,
        /// so that a node made on the client can take uploads and list items at once.
        /// </summary>
        public NodeModel()
        {
            // This also runs for every model that ToNode creates, before ToNode sets the fields.
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // In C#, derived property initializers run before this base constructor, so values
                // they set are kept. A derived constructor body runs afterwards and can still
                // replace these defaults.
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.GetValue(this) != null) continue;
                var type = property.PropertyType;
                if (type == typeof(DataCraftFile))
                    property.SetValue(this, DataCraftFile.CreateEmpty(this, property.Name));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DataCraftList<>))
                    property.SetValue(this, Activator.CreateInstance(type));
            }
        }
    }
}
