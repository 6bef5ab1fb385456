/*
 * Data node with an index, theme, titles, descriptions, tags and talent points, plus links and
 * files for students. Requirements point at other LesNode nodes, so nodes of this type reference
 * each other.
 */
using System.Collections.Generic;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;

namespace SELTAVEL
{
    [DataCraftScope(DataCraftScopes.All)]
    public class LesNode : NodeModel
    {
        public int Index { get; set; }
        public string Theme { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public string[] Tags { get; set; }
        public string[] LinksForStudent { get; set; }
        public List<DataCraftFile> FilesForStudent { get; set; }
        public NodeReference<LesNode>[] Requirements { get; set; }
        public int TalentPoints { get; set; }
    }
}
