using System;
using Telrevia.DataCraft.Lib.Interfaces;

namespace Telrevia.DataCraft.Lib.Models
{
    /// <summary>
    /// A relation to another node as it comes from the server: the node type and its app identifier.
    /// </summary>
    [Serializable]
    public class NodeReference
    {
        public string AppIdentifier { get; set; }
        public string NodeDefinitionName { get; set; }
        /// <summary>
        /// DCLib neither sets nor sends Scope when it reads or writes relations.
        /// </summary>
        public string Scope { get; set; }
    }

    /// <summary>
    /// A relation to a node of type T; Node holds the node itself once it is loaded.
    /// </summary>
    [Serializable]
    public class NodeReference<T> : NodeReference where T : INode
    {
        /// <summary>The node definition name used in the url of the related node.</summary>
        public string Type => string.IsNullOrEmpty(NodeDefinitionName) ? DCLib.Instance.GetNameFromNodeType(typeof(T)) : NodeDefinitionName;

        /// <summary>
        /// Not serialized. DCLib sends this node's values only while the reference depth allows.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public T Node { get; set; }

        public static NodeReference<T> Create(T node, string nodeDefinitionName = null)
        {
            // The name comes from the node's runtime type, so a derived node gives the derived
            // type's name rather than T's.
            return new NodeReference<T>()
            {
                AppIdentifier = node.AppIdentifier,
                NodeDefinitionName = nodeDefinitionName ?? DCLib.Instance.GetNameFromNodeType(node.GetType()),
                Node = node
            };
        }

        /// <summary>
        /// No Node is attached, so no related values are ever sent for this reference.
        /// </summary>
        public static NodeReference<T> Create(string appIdentifier, string nodeDefinitionName = null)
        {
            return new NodeReference<T>()
            {
                AppIdentifier = appIdentifier,
                NodeDefinitionName = nodeDefinitionName ?? DCLib.Instance.GetNameFromNodeType(typeof(T))
            };
        }
    }
}
