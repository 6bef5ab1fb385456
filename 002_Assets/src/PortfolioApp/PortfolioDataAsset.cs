/*
 * Asset holding lesson, portfolio item and judgement nodes. LoadAllNodes replaces all three lists
 * with a fresh fetch, and the read-only properties expose whichever lists are current.
 */
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace SELTAVEL.PortfolioApp
{
    [Serializable]
    [CreateAssetMenu(menuName = "PortfolioApp/Portfolio Data Asset", fileName = "New PortfolioData Asset")]
    public class PortfolioDataAsset : ScriptableObject
    {
        [Header("Nodes")]
        [SerializeField] private List<LesNode> lessons = new();
        [SerializeField] private List<PortfolioItemNode> portfolioItems = new();
        [SerializeField] private List<PortfolioItemJudgementNode> portfolioItemsJudgements = new();

        public IReadOnlyList<LesNode> Lessons => lessons;
        public IReadOnlyList<PortfolioItemNode> PortfolioItems => portfolioItems;
        public IReadOnlyList<PortfolioItemJudgementNode> PortfolioItemsJudgements => portfolioItemsJudgements;
        /// <summary>
        /// A null list counts as empty, so the asset is empty only when all three lists are null or
        /// have no items.
        /// </summary>
        public bool IsEmpty => (lessons?.Count ?? 0) == 0
                                && (portfolioItems?.Count ?? 0) == 0
                                && (portfolioItemsJudgements?.Count ?? 0) == 0;

        public async Awaitable LoadAllNodes()
        {
            // Clears the old lists in place, so a collection a caller got earlier from a property
            // is emptied too. Until the fetch returns, the properties read as empty.
            lessons?.Clear();
            portfolioItems?.Clear();
            portfolioItemsJudgements?.Clear();

            (List<LesNode>, List<PortfolioItemNode>, List<PortfolioItemJudgementNode>)
                allNodes = await LessonUtility.FetchAllNodesAsync(1000);

            // Assigns the fetched lists themselves, so earlier references keep pointing at the
            // cleared lists.
            lessons = allNodes.Item1;
            portfolioItems = allNodes.Item2;
            portfolioItemsJudgements = allNodes.Item3;
        }
    }
}
