/*
 * Data node tying a LesNode reference to a Sent flag, a text and a list of files.
 */
using System;
using System.Collections.Generic;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using UnityEngine;

namespace SELTAVEL
{

    [Serializable]
    [DataCraftScope(DataCraftScopes.Teacher | DataCraftScopes.Student)]
    public class PortfolioItemNode : NodeModel
    {
        /// <summary>
        /// Unlike the other three properties, this one has no field: SerializeField, so Unity's
        /// serializer skips it.
        /// </summary>
        public NodeReference<LesNode> Les { get; set; }
        [field: SerializeField] public bool Sent { get; set; }
        [field: SerializeField] public string Bewijslast { get; set; } = string.Empty;
        [field: SerializeField] public List<DataCraftFile> BewijsBestanden { get; set; } = new List<DataCraftFile>();
    }
}
