/*
 * Extension methods that find the judgements for a portfolio item and compute a lesson's score
 * from them. The score is the highest OverallScore among the matching judgements.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL.PortfolioApp {
	public static class LesNodeExtensions {
		//--------------------------------------------------------------------------------
		// PUBLIC
		//--------------------------------------------------------------------------------
		public static async Awaitable<List<PortfolioItemJudgementNode>>
		GetPortfolioItemJudgementNodesAsync(this PortfolioItemNode portfolioItem,
		IReadOnlyCollection<PortfolioItemJudgementNode> portfolioItemJudgements) {
			// Matches on the judgement's PortfolioItem AppIdentifier. Each match's node is then
			// loaded one after another before the list is returned.
			var relevantJudgements = portfolioItemJudgements
				.Where(judgement => judgement.PortfolioItem?.AppIdentifier == portfolioItem.AppIdentifier)
				.ToList();

			foreach (var judgement in relevantJudgements) {
				await judgement.PortfolioItem.LoadNodeAsync();
			}

			return relevantJudgements;
		}

		public static float? GetPortfolioScore(this LesNode lesson, in IReadOnlyCollection<PortfolioItemNode> portfolioItems, in IReadOnlyCollection<PortfolioItemJudgementNode> portfolioItemJudgements) {
			// If several items belong to the lesson, the last one in the collection counts.
			var portfolioItem = portfolioItems
				.LastOrDefault(item => item.Les?.Node?.AppIdentifier == lesson.AppIdentifier);

			if (portfolioItem == null) {
				// Returns 0 when the lesson has no item, but null when an item exists without any
				// judgement.
				return 0f;
			}

			var judgements = portfolioItemJudgements
				.Where(judgement => judgement.PortfolioItem?.Node?.AppIdentifier == portfolioItem.AppIdentifier)
				.ToList();
			if (judgements.Count != 0) {
				// With judgements scoring 6.5 and 8, the result is 8.
				return judgements.Max(judgement => judgement.OverallScore);
			}

			return null;
		}

		public static async Awaitable<float?> GetPortfolioScoreForIndex(this LesNode lesson, int index, IReadOnlyCollection<PortfolioItemNode> portfolioItems, IReadOnlyCollection<PortfolioItemJudgementNode> portfolioItemJudgements) {
			var currentPortfolioItems = await LessonUtility.GetPortfolioItemsAsync(lesson, portfolioItems);
			// An index outside the items found for the lesson gives null instead of throwing.
			if (index < 0 || index >= currentPortfolioItems.Count) {
				return null;
			}

			var portfolioItem = currentPortfolioItems[index];
			if (portfolioItem == null) {
				return null;
			}

			var judgements = portfolioItemJudgements
				.Where(judgement => judgement.PortfolioItem?.Node?.AppIdentifier == portfolioItem.AppIdentifier)
				.ToList();
			if (judgements.Count != 0) {
				return judgements.Max(judgement => judgement.OverallScore);
			}

			return null;
		}
	}
}
