/*
 * Loads lessons, portfolio items and judgements from DataCraft through paged queries, ties each
 * item to its lesson and each judgement to its item using the lists already loaded, and derives
 * lesson state from those lists. The fetches must run in order (lessons, then items, then
 * judgements), because each step resolves references against the list from the step before;
 * FetchAllNodesAsync keeps that order. Completion and locks are computed in memory from these
 * lists and the UserNode of the PortfolioInstance singleton. StartLesson is the only member here
 * that writes back to the server.
 */
using Telrevia.DataCraft.Lib.Builders;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.NodeModels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>
    /// Hulpmethoden rond <see cref="LesNode"/>, het koppelen van <see cref="PortfolioItemNode"/> met
    /// portfolio-lessen (<see cref="PortfolioItemNode.Les"/>), en <see cref="PortfolioItemJudgementNode"/>-overzichten.
    /// </summary>
    public static class LessonUtility
    {
        /// <summary>
        /// Together with MaxPages this caps one scoped fetch at 50 × 500 = 25,000 nodes; anything
        /// past that is dropped, with a warning.
        /// </summary>
        private const int FetchPageSize = 500;
        private const int MaxPages = 50;

        /// <summary>
        /// Haalt alle pagina's voor één scope op (alle <c>T</c>-knopen), met paginering tot
        /// <see cref="MaxPages"/> pagina's van <see cref="FetchPageSize"/>.
        /// </summary>
        static async Awaitable<List<T>> FetchAllScopedPagesAsync<T>() where T : INode, new()
        {
            var allNodes = new List<T>();
            for (var page = 1; page <= MaxPages; page++)
            {
                var result = await DataCraft.PaginateNodesAsync<T>(page, FetchPageSize, true);
                // A null Nodes collection counts as an empty page, so it also ends the loop below.
                var list = result.Nodes?.ToList() ?? new List<T>();
                allNodes.AddRange(list);
                // Stops on an empty page, when the server reports no page count, or on the last
                // reported page; with TotalPages = 3, pages 1 to 3 are fetched and the loop breaks
                // at page 3.
                if (list.Count == 0 || result.TotalPages <= 0 || page >= result.TotalPages)
                    break;
                // Reached only when page 50 did not break, meaning the server still reports more
                // pages; the for bound then ends the loop.
                if (page == MaxPages)
                {
                    Debug.LogWarning($"[Portfolio] {typeof(T).Name}: gestopt na {MaxPages} pagina's van {FetchPageSize}. " +
                                     "Er zijn er mogelijk meer.");
                }
            }
            return allNodes;
        }

        public static async Awaitable<List<LesNode>> FetchAllLessonNodesAsync()
        {
            List<LesNode> nodes = await FetchAllScopedPagesAsync<LesNode>();
            // OrderBy is stable, so lessons with the same Index keep the order they were fetched
            // in.
            return new List<LesNode>(nodes.OrderBy(les => les.Index));
        }

        /// <summary>
        /// Haalt portfolio-items op (alle pagina's) en plakt aan elk item <see cref="LesNode"/> vanuit het
        /// meegegeven lijst van les-knopen (<see cref="NodeReferenceExtensionMethods.LoadFromPreloadedList{T}"/>).
        /// </summary>
        public static async Awaitable<List<PortfolioItemNode>> FetchAllPortfolioItemNodesAsync(
            IReadOnlyCollection<LesNode> preloadedList)
        {
            var portfolioItemNodes = await FetchAllScopedPagesAsync<PortfolioItemNode>();
            foreach (PortfolioItemNode portfolioItemNode in portfolioItemNodes)
            {
                // Items without a Les reference stay in the returned list but remain unresolved;
                // the later lookups use ?. and so ignore them.
                if (portfolioItemNode.Les == null)
                {
                    Debug.LogWarning(
                        $"[Portfolio] PortfolioItemNode '{portfolioItemNode.AppIdentifier}' heeft geen Les-relatie en wordt overgeslagen.");
                    continue;
                }

                // Resolves the reference from the preloaded lessons rather than with a new
                // request, which is why lessons must be fetched before items.
                portfolioItemNode.Les.LoadFromPreloadedList(preloadedList);
            }

            return portfolioItemNodes;
        }

        /// <summary>
        /// Haalt <see cref="PortfolioItemJudgementNode"/>-rijen van het huidige account op en koppelt
        /// <see cref="PortfolioItemJudgementNode.PortfolioItem"/> met <see cref="NodeReferenceExtensionMethods.LoadFromPreloadedList{T}"/>
        /// (zelfde patroon als items ↔ lessen).
        /// </summary>
        public static async Awaitable<List<PortfolioItemJudgementNode>> FetchAllUserPortfolioItemJudgementNodesAsync(
            int hitsPerPageLimit,
            IReadOnlyCollection<PortfolioItemNode> portfolioItemNodes)
        {
            // Only judgements whose PortfolioItem is one of these item identifiers are requested.
            var itemIds = portfolioItemNodes.Select(p => p.AppIdentifier).ToList();

            var allJudgementNodes = new List<PortfolioItemJudgementNode>();
            // Same stop rules as FetchAllScopedPagesAsync, but the page size comes from
            // hitsPerPageLimit and hitting MaxPages ends the loop without a warning.
            for (var page = 1; page <= MaxPages; page++)
            {
                var result = await DataCraft.PaginateNodesAsync<PortfolioItemJudgementNode>(queryBuilder =>
                {
                    queryBuilder.SetLimit(hitsPerPageLimit);
                    queryBuilder.SetPage(page);
                    queryBuilder.AddFilter("PortfolioItem", itemIds);
                });

                var list = result.Nodes?.ToList() ?? new List<PortfolioItemJudgementNode>();
                allJudgementNodes.AddRange(list);
                if (list.Count == 0 || result.TotalPages <= 0 || page >= result.TotalPages)
                    break;
            }

            foreach (PortfolioItemJudgementNode judgement in allJudgementNodes)
            {
                if (judgement.PortfolioItem == null)
                {
                    Debug.LogWarning(
                        $"[Portfolio] PortfolioItemJudgementNode '{judgement.AppIdentifier}' heeft geen PortfolioItem-relatie en wordt overgeslagen.");
                    continue;
                }

                // Resolves against the items passed in, so a judgement for an item outside that
                // list keeps an unresolved reference.
                judgement.PortfolioItem.LoadFromPreloadedList(portfolioItemNodes);
            }

            return allJudgementNodes;
        }

        public static async Awaitable<(
            List<LesNode> lessonNodes,
            List<PortfolioItemNode> portfolioItemNodes,
            List<PortfolioItemJudgementNode> allUserPortfolioItemJudgementNodes
            )> FetchAllNodesAsync(int hitsPerPageLimit = 1000)
        {
            // Each await needs the result of the one before, so the three fetches run one after
            // another rather than in parallel.
            var allLessonNodes = await FetchAllLessonNodesAsync();
            var allPortfolioItemNodes = await FetchAllPortfolioItemNodesAsync(allLessonNodes);
            var allUserPortfolioItemJudgementNodes = await FetchAllUserPortfolioItemJudgementNodesAsync(hitsPerPageLimit, allPortfolioItemNodes);

            return (
                allLessonNodes,
                allPortfolioItemNodes,
                allUserPortfolioItemJudgementNodes
            );
        }

        public static List<LesNode> GetCompletedLessons(float minimumScore, IReadOnlyCollection<LesNode> allLessonNodes, IReadOnlyCollection<PortfolioItemNode> allPortfolioItemNodes, IReadOnlyCollection<PortfolioItemJudgementNode> allUserPortfolioItemJudgementNodes)
        {
            List<LesNode> completedLessons = new List<LesNode>();

            foreach (LesNode lessonNode in allLessonNodes)
            {
                // This query is deferred and is re-run for every Contains call in the Any below.
                // Only items whose Les reference has been resolved to a node can match.
                var portfolioItemsAppIdentifiersForLesson = allPortfolioItemNodes
                    .Where(item => item.Les?.Node?.AppIdentifier == lessonNode.AppIdentifier).Select(p => p.AppIdentifier);

                // One qualifying judgement is enough. For example, if lesson L1 has items P1 and
                // P2, a judgement on P2 with OverallScore 7 and minimumScore 5.5 marks L1
                // completed, whatever the scores on P1.
                var isCompleted = allUserPortfolioItemJudgementNodes.Any(
                    p => portfolioItemsAppIdentifiersForLesson.Contains(p.PortfolioItem?.Node?.AppIdentifier) && p.OverallScore >= minimumScore
                );

                if (isCompleted)
                {
                    completedLessons.Add(lessonNode);
                }
            }

            return completedLessons;
        }

        /// <summary>
        /// Fetches everything again with the default hitsPerPageLimit of 1000 on every call.
        /// </summary>
        public static async Awaitable<List<LesNode>> GetCompletedLessonsAsync(float minimumScore)
        {
            var (allLessonNodes, allPortfolioItemNodes, allUserPortfolioItemJudgementNodes) =
                await FetchAllNodesAsync();

            return GetCompletedLessons(minimumScore, allLessonNodes, allPortfolioItemNodes,
                                       allUserPortfolioItemJudgementNodes);
        }

        /// <summary>
        /// Matches on the reference's own AppIdentifier, so unresolved references count too. True
        /// when any item for this lesson has Sent set.
        /// </summary>
        public static bool IsSent(this LesNode lesson, in IEnumerable<PortfolioItemNode> portfolioItems)
        {
            return portfolioItems.Any(item =>
                item.Les?.AppIdentifier == lesson.AppIdentifier && item.Sent
            );
        }

        /// <summary>
        /// Unlike IsSent, this goes through Les.Node, so only items whose lesson reference was
        /// resolved count; any such item makes the lesson busy, sent or not.
        /// </summary>
        public static bool IsBusy(this LesNode lesson, in IEnumerable<PortfolioItemNode> portfolioItems)
        {
            return portfolioItems.Any(portfolioItemNode =>
                portfolioItemNode.Les?.Node?.AppIdentifier == lesson.AppIdentifier
            );
        }

        /// <summary>
        /// A lesson counts as started when its identifier is among the user's StartedLessons
        /// references.
        /// </summary>
        public static bool IsStarted(this LesNode lesson, in UserNode userNode)
        {
            return userNode.StartedLessons.Any(nodeReference =>
                nodeReference.AppIdentifier == lesson.AppIdentifier
            );
        }

        /// <summary>
        /// Does nothing when the lesson is already started. Otherwise it adds a reference with no
        /// loaded node and saves only the StartedLessons field of the singleton's UserNode. The
        /// local list changes before the save, so a failing save leaves the lesson listed locally.
        /// </summary>
        public static async Awaitable StartLesson(LesNode lesson)
        {
            if (!IsStarted(lesson, SingletonMonoBehaviour<PortfolioInstance>.Instance.UserNode))
            {
                var nodeReference = NodeReference<LesNode>.Create(lesson.AppIdentifier, null);
                SingletonMonoBehaviour<PortfolioInstance>.Instance.UserNode.StartedLessons.Add(nodeReference);
                await DataCraft.SaveNodeAsync(SingletonMonoBehaviour<PortfolioInstance>.Instance.UserNode, new[] { "StartedLessons" });
            }
        }

        /// <summary>
        /// A lesson with a null or empty Requirements array is never locked by requirements.
        /// </summary>
        public static bool IsLockedByRequirements(this LesNode lesson, IEnumerable<LesNode> completedLessons)
        {
            if (lesson.Requirements == null || lesson.Requirements.Length == 0)
                return false;

            // Locked when at least one requirement is missing from completedLessons. With
            // requirements A and B and only A completed, B is missing, so the lesson is locked; an
            // empty completedLessons locks every lesson that has requirements.
            return lesson.Requirements.Any(requirement =>
                completedLessons.All(completedLesson =>
                    completedLesson.AppIdentifier != requirement.AppIdentifier
                )
            );
        }

        /// <summary>Gebruikerslocks uit <see cref="UserNode.LockedLessons"/>.</summary>
        public static bool IsLockedForUser(this LesNode lesson, in UserNode userNode)
        {
            // This lock is set per user and does not depend on completed lessons.
            return userNode.LockedLessons.Any(nodeReference =>
                nodeReference.AppIdentifier == lesson.AppIdentifier
            );
        }

        /// <summary>
        /// Either reason alone locks the lesson; the requirement check runs first.
        /// </summary>
        public static bool IsLocked(this LesNode lesson, in UserNode userNode, IEnumerable<LesNode> completedLessons)
        {
            return IsLockedByRequirements(lesson, completedLessons) || IsLockedForUser(lesson, userNode);
        }

        /// <summary>
        /// Geeft portfolio-items waarvan de <see cref="PortfolioItemNode.Les"/>-referentie naar deze les wijst,
        /// en laadt deze portfolio-knopen (incl. hun <see cref="LesNode"/>).
        /// </summary>
        public static async Awaitable<List<PortfolioItemNode>> GetPortfolioItemsAsync(LesNode lesson, IEnumerable<PortfolioItemNode> portfolioItemNodes)
        {
            // Filters on the reference's identifier, so items with a null Les are left out.
            var items = portfolioItemNodes
                .Where(item => item.Les?.AppIdentifier == lesson.AppIdentifier)
                .ToList();

            foreach (var item in items)
            {
                // Each matching item's lesson reference is loaded in turn, one await after
                // another.
                await item.Les.LoadNodeAsync();
            }

            return items;
        }
    }
}
