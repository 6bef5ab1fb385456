/*
 * Data node with a score, a written justification and a StartNewRound flag for one referenced
 * PortfolioItemNode.
 */
using System;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    [DataCraftScope(DataCraftScopes.Teacher | DataCraftScopes.Student)]
    public class PortfolioItemJudgementNode : NodeModel
    {
        /// <summary>
        /// field: SerializeField makes Unity serialize the auto-property's backing field.
        /// </summary>
        [field: SerializeField] public NodeReference<PortfolioItemNode> PortfolioItem { get; set; }
        [field: SerializeField] public int OverallScore { get; set; }
        [field: SerializeField] public string Justification { get; set; }
        [field: SerializeField] public bool StartNewRound { get; set; }
    }
}
