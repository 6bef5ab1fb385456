using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SELTAVEL.Curriculum;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Unity;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>
    /// Entry point of the portfolio flow. Shows the lesson picker, grouped by periode, and the
    /// lesson detail page.
    /// </summary>
    [AddComponentMenu("SELTAVEL/LessonsOverview/Controllers/LessonsOverviewController")]
    public class LessonsOverviewController : ViewController
    {
        [BoxGroup("References")]
        [SerializeField]
        [Required]
        private LessonSelectionView selectionView;

        [SerializeField]
        [BoxGroup("References")]
        [Required]
        private LessonDetailView detailView;

        [BoxGroup("References")]
        [Required]
        [SerializeField]
        private OverlayView loadingOverlayView;

        private readonly List<LesNode> allLessons = new List<LesNode>();
        private readonly List<PeriodeModel> periodes = new List<PeriodeModel>();

        private readonly Dictionary<string, List<PortfolioItemNode>> portfolioItemsByLes = new Dictionary<string, List<PortfolioItemNode>>();

        private readonly List<PortfolioItemJudgementNode> judgements = new List<PortfolioItemJudgementNode>();

        private readonly Dictionary<string, LessonLockState> lockStates = new Dictionary<string, LessonLockState>();
        private readonly Dictionary<string, List<RondeColor>> rondes = new Dictionary<string, List<RondeColor>>();

        // Which lesson the portfolio was last left on; persists across portfolio launches in one session.
        private static string lastOpenedLesId;

        private bool isLoaded;

        /// <summary>
        /// Opens the portfolio: loads the curriculum, shows the lesson picker and reopens the
        /// lesson that was last left open, if it still exists.
        /// </summary>
        public async Awaitable OpenPortfolioAsync()
        {
            detailView.gameObject.SetActive(false);
            selectionView.gameObject.SetActive(false);
            loadingOverlayView.gameObject.SetActive(true);

            try
            {
                // The reset inside LoadAllAsync runs first, so opening the portfolio again never
                // duplicates lessons, items or judgements from an earlier open.
                await LoadAllAsync();
                Do_ShowSelection();

                // Reopens the remembered lesson only if it is still in the freshly loaded list; an
                // identifier for a removed lesson leaves the user on the picker.
                if (!string.IsNullOrEmpty(lastOpenedLesId) && Get_Lesson(lastOpenedLesId) != null)
                {
                    Do_ShowLesson(lastOpenedLesId);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                selectionView.Do_SetMessage("Het portfolio kon niet geladen worden. Probeer het later opnieuw.");
            }
            finally
            {
                // Runs on success, on an empty curriculum and on failure alike, so the overlay can
                // never stay up.
                loadingOverlayView.gameObject.SetActive(false);
            }
        }

        private async Awaitable LoadAllAsync()
        {
            // Clears isLoaded as well, so until this load finishes Do_ShowSelection activates the
            // picker without building it from stale or partial data.
            Do_Reset();

            List<LesNode> lessonNodes = await LessonUtility.FetchAllLessonNodesAsync();
            if (lessonNodes == null || lessonNodes.Count == 0)
            {
                Debug.LogWarning("[Leerlijn] Geen lessen opgehaald.");
                selectionView.Do_SetMessage("Er zijn nog geen lessen beschikbaar.");
                // Returns with isLoaded still false, so the picker keeps this message instead of
                // being rebuilt.
                return;
            }

            allLessons.AddRange(lessonNodes);

            List<PortfolioItemNode> items = await LessonUtility.FetchAllPortfolioItemNodesAsync(allLessons);
            List<PortfolioItemJudgementNode> loadedJudgements = await LessonUtility.FetchAllUserPortfolioItemJudgementNodesAsync(1000, items);
            judgements.AddRange(loadedJudgements);

            foreach (LesNode lesson in allLessons)
            {
                // Sorted by Id so the list ends with the highest-Id item; Get_Status and
                // Get_AccentColor take LastOrDefault as the newest item. Items whose Les is null
                // belong to no lesson and are dropped.
                portfolioItemsByLes[lesson.AppIdentifier] = items.Where(item => item.Les != null && item.Les.AppIdentifier == lesson.AppIdentifier).OrderBy(item => item.Id).ToList();
            }

            // This is the periodes field itself, so the AddRange below fills the field.
            List<PeriodeModel> loadedPeriodes = periodes;
            List<PeriodeModel> leerlijnPeriodes = await CurriculumRepository.FetchLeerlijnAsync(SessionManager.mainGroup, allLessons);
            loadedPeriodes.AddRange(leerlijnPeriodes);

            // Lock states and rondes need every lesson and every judgement in memory, so they are
            // built only after all fetches above have finished.
            foreach (LesNode lesson in allLessons)
            {
                lockStates[lesson.AppIdentifier] = Build_LockState(lesson);
                rondes[lesson.AppIdentifier] = Build_Rondes(lesson.AppIdentifier);
            }

            isLoaded = true;
        }

        private void Do_Reset()
        {
            allLessons.Clear();
            periodes.Clear();
            portfolioItemsByLes.Clear();

            judgements.Clear();

            lockStates.Clear();
            rondes.Clear();

            isLoaded = false;
        }

        /// <summary>
        /// Evaluates a lesson's requirements against the student's own score history. A lesson with
        /// requirements starts locked; it unlocks when any resolvable requirement is satisfied, or
        /// when none of its requirements can be resolved. Unsatisfied requirements are collected by
        /// index. A teacher's lock for the current user locks the lesson again.
        /// </summary>
        private LessonLockState Build_LockState(LesNode lesson)
        {
            NodeReference<LesNode>[] requirements = lesson.Requirements ?? Array.Empty<NodeReference<LesNode>>();

            LessonLockState state = LessonLockState.Unlocked;
            // Any requirement at all starts the lesson locked; the loop can only unlock it.
            state.Locked = requirements.Length > 0;

            int resolvableCount = 0;

            foreach (NodeReference<LesNode> reference in requirements)
            {
                if (reference == null)
                {
                    continue;
                }

                // Resolution looks only at lessons already in allLessons; a requirement outside
                // that list stays unresolved.
                reference.LoadFromPreloadedList(allLessons);

                if (reference.Node == null)
                {
                    // Could not be resolved; skip it rather than permanently locking the lesson.
                    Debug.LogWarning($"[Leerlijn] Vereiste '{reference.AppIdentifier}' van les '{lesson.AppIdentifier}' is niet op te lossen en wordt overgeslagen.");
                    continue;
                }

                resolvableCount++;

                // One passed requirement is enough to unlock, so requirements act as alternatives
                // here. Get_IsLockedByRequirementsStrict instead locks on any unpassed
                // requirement, and the two can disagree for the same lesson.
                if (Get_IsRequirementSatisfied(reference.AppIdentifier))
                {
                    state.Locked = false;
                }
                else
                {
                    // Indexes are recorded even when another requirement unlocks the lesson, so a
                    // non-empty list does not by itself mean locked.
                    state.RequiredLessonIndexes.Add(reference.Node.Index);
                }
            }

            // Requirements that are all null or all unresolved must not lock the lesson forever.
            if (resolvableCount == 0)
            {
                state.Locked = false;
            }

            // A teacher's per-user lock overrides whatever unlocked it above - the lesson stays
            // closed regardless of how well the student has (or hasn't) done in the requirement.
            if (!state.Locked && LessonUtility.IsLockedForUser(lesson, SingletonMonoBehaviour<PortfolioInstance>.Instance.UserNode))
            {
                state.Locked = true;
                state.LockedByTeacher = true;
            }

            return state;
        }

        /// <summary>
        /// Whether any portfolio item of a required lesson has a latest score high enough to count
        /// as passed.
        /// </summary>
        private bool Get_IsRequirementSatisfied(string requirementLesId)
        {
            // Same boundary as yellow in Build_Rondes: a latest score of 55 passes and shows
            // yellow, 54.9 fails and shows red.
            const float passThreshold = 55f;

            foreach (PortfolioItemNode item in Get_PortfolioItems(requirementLesId))
            {
                // Only the newest judgement counts; an older passing score is ignored if a later
                // one is lower.
                if (Get_LatestScore(item) is float score && score >= passThreshold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether a lesson has at least one requirement that isn't satisfied by the student's own
        /// score history.
        /// </summary>
        /// <param name="lesson">Lesson to check.</param>
        /// <returns>True when at least one requirement isn't passed yet.</returns>
        public bool Get_IsLockedByRequirementsStrict(LesNode lesson)
        {
            NodeReference<LesNode>[] requirements = lesson.Requirements ?? Array.Empty<NodeReference<LesNode>>();

            if (requirements.Length == 0)
            {
                return false;
            }

            foreach (NodeReference<LesNode> reference in requirements)
            {
                // Unlike Build_LockState, an unresolved requirement has no items, so it counts as
                // not passed and locks the lesson.
                if (reference != null && !Get_IsRequirementSatisfied(reference.AppIdentifier))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether the current user's own UserNode has a personal lock against this lesson.
        /// </summary>
        public bool Get_IsLockedByTeacher(LesNode lesson)
        {
            return LessonUtility.IsLockedForUser(lesson, SingletonMonoBehaviour<PortfolioInstance>.Instance.UserNode);
        }

        /// <summary>
        /// Ronde markers for a lesson, evaluated from the existing judgements: green >= 75,
        /// yellow 55-75, red below 55, white until scored.
        /// </summary>
        private List<RondeColor> Build_Rondes(string lesId)
        {
            var result = new List<RondeColor>();

            // One marker per portfolio item, in ascending Id order.
            foreach (PortfolioItemNode item in Get_PortfolioItems(lesId))
            {
                if (Get_LatestScore(item) is not float score)
                {
                    result.Add(RondeColor.White);
                }
                else if (score >= 75f)
                {
                    result.Add(RondeColor.Green);
                }
                else if (score >= 55f)
                {
                    result.Add(RondeColor.Yellow);
                }
                else
                {
                    result.Add(RondeColor.Red);
                }
            }

            return result;
        }

        /// <summary>
        /// Score of a portfolio item's newest judgement; null when no judgement exists yet.
        /// </summary>
        private float? Get_LatestScore(PortfolioItemNode item)
        {
            PortfolioItemJudgementNode latest = null;

            // Scans every loaded judgement for each call, so the cost grows with items times
            // judgements.
            foreach (PortfolioItemJudgementNode judgement in judgements)
            {
                if (judgement.PortfolioItem == null || judgement.PortfolioItem.AppIdentifier != item.AppIdentifier)
                {
                    continue;
                }

                // Highest Id is taken as newest; ties keep the first one found.
                if (latest == null || judgement.Id > latest.Id)
                {
                    latest = judgement;
                }
            }

            return latest?.OverallScore;
        }

        public List<PortfolioItemNode> Get_PortfolioItems(string lesId)
        {
            // Returns the cached list itself for known lessons, so changes by a caller change the
            // cache; unknown lessons get a new empty list.
            return portfolioItemsByLes.TryGetValue(lesId, out List<PortfolioItemNode> items) ? items : new List<PortfolioItemNode>();
        }

        public List<RondeColor> Get_Rondes(string lesId)
        {
            return rondes.TryGetValue(lesId, out var r) ? r : new List<RondeColor>();
        }

        public LessonLockState Get_LockState(string lesId)
        {
            return lockStates.TryGetValue(lesId, out LessonLockState state) ? state : LessonLockState.Unlocked;
        }

        public LesNode Get_Lesson(string lesId)
        {
            return allLessons.FirstOrDefault(lesson => lesson.AppIdentifier == lesId);
        }

        public bool Get_IsStarted(string lesId)
        {
            return SingletonMonoBehaviour<PortfolioInstance>.Instance.UserNode.StartedLessons.Any(reference => reference.AppIdentifier == lesId);
        }

        public LessonStatus Get_Status(string lesId)
        {
            // The last item is the one with the highest Id, because of the ordering at load time.
            PortfolioItemNode latest = Get_PortfolioItems(lesId).LastOrDefault();

            if (latest == null)
            {
                return Get_IsStarted(lesId) ? LessonStatus.Toegewezen : LessonStatus.NietBegonnen;
            }

            // A score takes precedence over the sent flag: a judged item is Beoordeeld even when
            // it is also sent.
            if (Get_LatestScore(latest).HasValue)
            {
                return LessonStatus.Beoordeeld;
            }

            return latest.Sent ? LessonStatus.Ingeleverd : LessonStatus.Bezig;
        }

        public string Get_StatusLabel(LessonStatus status)
        {
            return LessonPalette.StatusLabel(status);
        }

        public StatusViewColorPair Get_StatusColors(string lesId)
        {
            LessonStatus status = Get_Status(lesId);

            return new StatusViewColorPair
            {
                TextColor = LessonPalette.StatusColor(status),
                BackgroundColor = LessonPalette.StatusPillBackground(status)
            };
        }

        /// <summary>
        /// Accent color for a lesson card, tied to the newest portfolio item's score and sent state.
        /// Null when the lesson has no portfolio items and hasn't been started.
        /// </summary>
        public Color? Get_AccentColor(string lesId)
        {
            PortfolioItemNode latest = Get_PortfolioItems(lesId).LastOrDefault();
            if (latest == null)
            {
                return Get_IsStarted(lesId) ? LessonPalette.Secondary500 : null;
            }

            return LessonPalette.ProgressColor(Get_LatestScore(latest), latest.Sent);
        }

        public Color Get_RondeColor(RondeColor color)
        {
            return LessonPalette.RondeDotColor(color);
        }

        /// <summary>
        /// Index of the periode that contains the given lesson, or -1 when the lesson belongs to no
        /// periode. Used for sibling navigation in the detail view.
        /// </summary>
        public int Get_PeriodeIndexForLesson(string lesId)
        {
            // Returns the first matching periode if a lesson appears in more than one.
            return periodes.FindIndex(periode => periode.Lessons.Any(lesson => lesson.AppIdentifier == lesId));
        }

        public PeriodeModel Get_PeriodeForLesson(string lesId)
        {
            var index = Get_PeriodeIndexForLesson(lesId);
            return index == -1 ? null : periodes[index];
        }

        public bool Get_PeriodeStartedForLesson(string lesId)
        {
            // A lesson in no periode counts as started, so it can always be opened.
            return Get_PeriodeForLesson(lesId)?.Started ?? true;
        }

        /// <summary>
        /// Whether a lesson card may be opened at all: only when its periode has started, or when
        /// it belongs to no periode.
        /// </summary>
        public bool Get_CanOpenLesson(string lesId)
        {
            return Get_PeriodeStartedForLesson(lesId);
        }

        public string Get_LastStartedLessonId()
        {
            // Walks the started periodes from the end, so the result is the latest started lesson
            // in curriculum order; null when none is started.
            var lessons = periodes.Where(periode => periode.Started).SelectMany(periode => periode.Lessons).ToList();
            for (var index = lessons.Count - 1; index >= 0; index--)
            {
                if (Get_IsStarted(lessons[index].AppIdentifier))
                {
                    return lessons[index].AppIdentifier;
                }
            }

            return null;
        }

        public LessonModel Build_LessonModel(string lesId)
        {
            LesNode lesson = Get_Lesson(lesId);
            if (lesson == null)
            {
                return null;
            }

            return new LessonModel
            {
                Les = lesson,
                PortfolioItems = Get_PortfolioItems(lesId),
                Started = Get_IsStarted(lesId),
                Lock = Get_LockState(lesId),
                PeriodeStarted = Get_PeriodeStartedForLesson(lesId),
                Periode = Get_PeriodeForLesson(lesId)
            };
        }

        public void Do_ShowSelection()
        {
            detailView.gameObject.SetActive(false);
            selectionView.gameObject.SetActive(true);

            if (!isLoaded)
            {
                return;
            }

            if (periodes.Count == 0)
            {
                selectionView.Do_SetMessage("Voor deze groep is nog geen leerlijn ingesteld. Neem contact op met je docent.");
                return;
            }

            selectionView.Do_Build(periodes, this);
            // Scrolls to the last started lesson; the argument is null when nothing has been
            // started yet.
            selectionView.Do_ScrollToLesson(Get_LastStartedLessonId());
        }

        public void Do_ShowLesson(string lesId)
        {
            // Stored in a static field so the next OpenPortfolioAsync reopens this lesson.
            lastOpenedLesId = lesId;

            selectionView.gameObject.SetActive(false);
            detailView.gameObject.SetActive(true);
            detailView.Do_Show(Build_LessonModel(lesId), this);
        }

        public void Do_GoToPicker()
        {
            // Forgetting the lesson makes the next portfolio open land on the picker.
            lastOpenedLesId = null;
            Do_ShowSelection();
        }

        public void On_LessonCardClicked(string lesId)
        {
            if (!Get_CanOpenLesson(lesId))
            {
                return;
            }

            Do_ShowLesson(lesId);
        }

        /// <summary>
        /// Lessons in the same periode as the given lesson, or empty when it belongs to no periode.
        /// </summary>
        public List<LesNode> Get_SiblingsInPeriode(string lesId)
        {
            return Get_PeriodeForLesson(lesId)?.Lessons ?? new List<LesNode>();
        }

        /// <summary>
        /// Shows the previous (direction = -1) or next (direction = +1) lesson of the same periode.
        /// Does nothing when the lesson belongs to no periode or the target is out of range.
        /// </summary>
        public void Do_GoToSibling(string lesId, int direction)
        {
            List<LesNode> siblings = Get_SiblingsInPeriode(lesId);
            int currentIndex = siblings.FindIndex(lesson => lesson.AppIdentifier == lesId);
            if (currentIndex == -1)
            {
                return;
            }

            // Direction is not limited to one step: from index 1, direction -1 gives 0, while -2
            // gives -1 and does nothing.
            int targetIndex = currentIndex + direction;
            if (targetIndex < 0 || targetIndex >= siblings.Count)
            {
                return;
            }

            Do_ShowLesson(siblings[targetIndex].AppIdentifier);
        }
    }
}
