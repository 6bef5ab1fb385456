/*
 * Builds a group's lesson plan as a list of PeriodeModel. It reads the group's route id, fetches
 * that route's period nodes page by page, and turns each node into a model whose lessons are
 * resolved against a lesson collection the caller has already loaded. It then sets each model's
 * Started flag from the group's active-period set. FetchLeerlijnAsync is the only public entry and
 * calls the helpers in that order. The period fetch tries a relation-filtered query first and
 * falls back to an unfiltered scan matched in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrevia.DataCraft.Lib.Builders;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Unity;
using UnityEngine;

namespace SELTAVEL.Curriculum
{
    /// <summary>
    /// Fetches the group's lesson plan (its LesRoute's periods and lesson roll).
    /// Returns an empty list when there is no group, no route, or a route without periods.
    /// </summary>
    public static class CurriculumRepository
    {
        /// <summary>
        /// Nodes asked for per page. Together with MaxPeriodePages this caps one fetch pass at 200
        /// × 20 = 4000 periods, and any periods beyond that are not fetched.
        /// </summary>
        private const int PeriodeFetchLimit = 200;
        private const int MaxPeriodePages = 20;

        /// <summary>
        /// Every exit returns a new list, never null. The early exits log why and return it empty.
        /// </summary>
        public static async Awaitable<List<PeriodeModel>> FetchLeerlijnAsync(
            GroupNode group,
            IReadOnlyCollection<LesNode> allLessons)
        {
            if (group == null)
            {
                Debug.LogWarning("[Leerlijn] Geen groep bekend; de leerlijn blijft leeg.");
                return new List<PeriodeModel>();
            }

            // The route's AppIdentifier is the filter key for the period query, so a route with an
            // empty id is handled like no route at all.
            if (group.LesRoute == null || string.IsNullOrEmpty(group.LesRoute.AppIdentifier))
            {
                Debug.LogWarning($"[Leerlijn] Groep '{group.AppIdentifier}' heeft geen LesRoute; de leerlijn blijft leeg.");
                return new List<PeriodeModel>();
            }

            var lesRouteAppId = group.LesRoute.AppIdentifier;
            List<PeriodeNode> periodeNodes = await FetchPeriodeNodesAsync(lesRouteAppId);

            if (periodeNodes.Count == 0)
            {
                Debug.LogWarning($"[Leerlijn] Geen periodes gevonden voor leerroute '{lesRouteAppId}'.");
                return new List<PeriodeModel>();
            }

            // Models keep the order in which the pages delivered the nodes; nothing here sorts
            // them.
            var periodes = new List<PeriodeModel>(periodeNodes.Count);
            foreach (PeriodeNode periodeNode in periodeNodes)
            {
                periodes.Add(new PeriodeModel
                {
                    AppIdentifier = periodeNode.AppIdentifier,
                    Label = string.IsNullOrEmpty(periodeNode.Name) ? "Periode" : periodeNode.Name,
                    // Set again from the group's ActivePeriods below.
                    Started = true,
                    Lessons = ResolveLessons(periodeNode, allLessons)
                });
            }

            // Runs after every model exists because it needs the full list to decide whether any
            // period is named active.
            ApplyPeriodeStarted(periodes, group);
            return periodes;
        }

        /// <summary>
        /// Fetches the periods that belong to one LesRoute.
        /// The relation filter is asked for first; if it comes back empty, the pages are
        /// fetched unfiltered and matched on the LesRoute in memory instead.
        /// </summary>
        private static async Awaitable<List<PeriodeNode>> FetchPeriodeNodesAsync(string lesRouteAppId)
        {
            List<PeriodeNode> filtered = await FetchPeriodePagesAsync(
                queryBuilder => queryBuilder.RequireRelation("LesRoute", lesRouteAppId));

            if (filtered.Count > 0)
            {
                return filtered;
            }

            // When the route truly has no periods, this still pages through all periods up to the
            // page cap before returning empty.
            List<PeriodeNode> all = await FetchPeriodePagesAsync(null);
            List<PeriodeNode> matching = all
                .Where(periode => periode.LesRoute != null
                               && periode.LesRoute.AppIdentifier == lesRouteAppId)
                .ToList();

            // Only warns when the in-memory match finds periods that the filtered query missed. An
            // empty match returns an empty list without a warning.
            if (matching.Count > 0)
            {
                Debug.LogWarning($"[Leerlijn] De relatiefilter op LesRoute gaf niets terug, maar {matching.Count} van {all.Count} " +
                                 $"opgehaalde periodes horen wél bij leerroute '{lesRouteAppId}'. Er is dan iets mis met de query, niet met de data.");
            }

            return matching;
        }

        /// <param name="configure">Extra filtering on the query; null fetches without it.</param>
        private static async Awaitable<List<PeriodeNode>> FetchPeriodePagesAsync(Action<DataCraftQueryBuilder> configure)
        {
            var result = new List<PeriodeNode>();

            for (int page = 1; page <= MaxPeriodePages; page++)
            {
                DataCraftPaginatedNodes<PeriodeNode> paginated =
                    await DataCraft.PaginateNodesAsync<PeriodeNode>(queryBuilder =>
                    {
                        queryBuilder.SetLimit(PeriodeFetchLimit);
                        queryBuilder.SetPage(page);
                        configure?.Invoke(queryBuilder);
                    });

                // A null node list counts as an empty page, which ends the loop below.
                var pageNodes = paginated.Nodes?.ToList() ?? new List<PeriodeNode>();
                result.AddRange(pageNodes);

                // Stops on an empty page, on a non-positive TotalPages, or on the last page.
                // Example: TotalPages = 3 fetches pages 1, 2 and 3. TotalPages = 0 stops after
                // page 1, but that page's nodes are kept.
                if (pageNodes.Count == 0 || paginated.TotalPages <= 0 || page >= paginated.TotalPages)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>Resolves the periode's lesson references against the loaded LesNodes; keeps only those that resolve.</summary>
        private static List<LesNode> ResolveLessons(PeriodeNode periodeNode, IReadOnlyCollection<LesNode> allLessons)
        {
            var lessons = new List<LesNode>();
            if (periodeNode.Lessons == null)
            {
                return lessons;
            }

            // Lessons come out in the periode's reference order, and a lesson referenced twice is
            // added twice.
            foreach (NodeReference<LesNode> lesReference in periodeNode.Lessons)
            {
                if (lesReference == null)
                {
                    continue;
                }

                lesReference.LoadFromPreloadedList(allLessons);
                // A reference that still has no Node after the lookup is not in allLessons, so it
                // is left out rather than added as null.
                if (lesReference.Node == null)
                {
                    Debug.LogWarning($"[Leerlijn] Periode '{periodeNode.AppIdentifier}' verwijst naar les '{lesReference.AppIdentifier}', die niet in de opgehaalde lessen zit; de les wordt overgeslagen.");
                    continue;
                }

                lessons.Add(lesReference.Node);
            }

            return lessons;
        }

        /// <summary>
        /// Opens the periods named in the group's ActivePeriods and closes the rest.
        ///
        /// An unset ActivePeriods leaves every period open. The same goes for a set that
        /// names no period of this LesRoute.
        /// </summary>
        private static void ApplyPeriodeStarted(List<PeriodeModel> periodes, GroupNode group)
        {
            // Ids of active periods. Null references and empty ids are skipped, and repeated ids
            // collapse into one.
            var active = new HashSet<string>();
            if (group.ActivePeriods != null)
            {
                foreach (NodeReference<PeriodeNode> reference in group.ActivePeriods)
                {
                    if (reference != null && !string.IsNullOrEmpty(reference.AppIdentifier))
                    {
                        active.Add(reference.AppIdentifier);
                    }
                }
            }

            if (active.Count == 0)
            {
                foreach (PeriodeModel periode in periodes)
                {
                    periode.Started = true;
                }
                return;
            }

            // Example: ActivePeriods {A, X} with periods A, B and C opens only A. ActivePeriods
            // {X} alone matches none of them, so all three stay open and a warning is logged.
            if (periodes.Count(periode => active.Contains(periode.AppIdentifier)) == 0)
            {
                Debug.LogWarning($"[Leerlijn] Group.ActivePeriods van '{group.AppIdentifier}' bevat geen periode uit deze leerroute; alle periodes worden opengezet.");
                foreach (PeriodeModel periode in periodes)
                {
                    periode.Started = true;
                }
                return;
            }

            foreach (PeriodeModel periode in periodes)
            {
                periode.Started = active.Contains(periode.AppIdentifier);
            }
        }
    }
}
