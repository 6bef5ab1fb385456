/*
 * Data node with a title, description, tags, an index and a _displayName string, available in all
 * DataCraft scopes.
 */
using System;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;

namespace SELTAVEL
{
    [Serializable]
    [DataCraftScope(DataCraftScopes.All)]
    public class WerkprocesNode : NodeModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string[] Tags { get; set; }
        public int Index { get; set; }
        public string _displayName { get; set; }
    }
}
