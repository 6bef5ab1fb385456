using System.Collections.Generic;

namespace Telrevia.DataCraft.Api.Models
{
    /// <summary>
    /// A node as the server sends it (GET and query results); DCLib.ToNode turns it into a model.
    /// </summary>
    public class Node
    {
        public int Id { get; set; }
        public string AppIdentifier { get; set; }
        public string NodeDefinitionName { get; set; }
        /// <summary>
        /// The scope arrives as a name. ToNode maps it onto DataCraftScopes, ignoring case.
        /// </summary>
        public string Scope { get; set; }
        public string ScopeId { get; set; }
        public List<NodeField> Fields { get; set; } = new List<NodeField>();
    }
}
