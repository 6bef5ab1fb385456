using System.Collections.Generic;

namespace SELTAVEL.Curriculum
{
    /// <summary>
    /// One Periode (leerlijn period) of the group's lesson plan, carrying its own ordered
    /// lesson list.
    /// </summary>
    public sealed class PeriodeModel
    {
        public string AppIdentifier;
        public string Label;
        public bool Started;
        public List<LesNode> Lessons = new();
    }

    /// <summary>
    /// default(LessonLockState) leaves RequiredLessonIndexes null; use Unlocked to get an empty
    /// list.
    /// </summary>
    public struct LessonLockState
    {
        public bool Locked;
        /// <summary>Indexes (within the owning periode's lesson list) of the lessons that must be completed to unlock this one.</summary>
        public List<int> RequiredLessonIndexes;
        public bool LockedByTeacher;

        /// <summary>
        /// Builds a new value with its own list on every access, so callers never share one list.
        /// </summary>
        public static LessonLockState Unlocked => new()
        {
            Locked = false,
            RequiredLessonIndexes = new List<int>(),
            LockedByTeacher = false
        };
    }

    /// <summary>One Les, its open/lock state and its portfolio items, plus the periode it belongs to.</summary>
    public sealed class LessonModel
    {
        public LesNode Les;
        public bool Started;
        public LessonLockState Lock;
        public bool PeriodeStarted;
        public PeriodeModel Periode;
        public List<PortfolioItemNode> PortfolioItems = new();
    }
}
