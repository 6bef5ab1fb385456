/*
 * Data node describing a social media post: its group reference, poster and company names, date,
 * text, image file and like count. The scope attribute marks the node type as private.
 */
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using System;
using UnityEngine;

namespace SELTAVEL
{
    [DataCraftScope(Telrevia.DataCraft.Lib.Models.DataCraftScopes.Private)]
    public class SocialMediaPostNode : NodeModel
    {
        public NodeReference<GroupNode> Group { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public DateTime Date { get; set; }
        public string Text { get; set; }
        public DataCraftFile Image { get; set; }
        public int Likes { get; set; }
    }
}
