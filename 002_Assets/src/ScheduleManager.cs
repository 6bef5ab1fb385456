using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// Generic per-service scheduler and singleton. It keeps future visits sorted by day and, at
    /// the start of each day, turns that day's visit into a timed action that calls the subclass's
    /// do_Visit at the preferred time. Subclasses supply the save key, the visit time window and
    /// the visit behaviour. Visits are persisted as a list of D plus the manager's own savable
    /// fields.
    /// </summary>
    public abstract class ScheduleManager<T, D> : Singleton<T>, IStartOfDay, IEndOfDay
        where T : ScheduleManager<T, D>
        where D : ScheduleData<D>, new()
    {
        /// <summary>
        /// Reset at every start of day and set by Do_VisitToday, whether the visit was scheduled or
        /// requested the same day.
        /// </summary>
        protected bool isVisitingToday = false;
        protected D visitDataToday = default(D);
        /// <summary>
        /// Kept in ascending day order by Do_ScheduleVisit, which On_StartOfDay relies on to stop
        /// early.
        /// </summary>
        protected List<D> scheduledVisits = new List<D>();

        //--------------------------------------------------

        public abstract string Get_DataKey();
        protected abstract GameTime get_PreferredVisitTime();
        protected abstract GameTime get_LatestVisitTime();

        protected abstract void do_Visit(D visit);

        //if the manager has been unlocked already
        protected virtual bool get_HasBeenUnlocked()
        {
            return true;
        }

        protected virtual bool get_CanVisitToday(bool showPopup)
        {
            // The visit is allowed only while the current time is at or before the latest visit
            // time; otherwise it is refused, optionally with a popup.
            var currentTime = Singleton<TimeManager>.Instance.CurrentTime;
            var latestTime = get_LatestVisitTime();

            if(currentTime.Get_IsBeforeOrSame(latestTime))
            {
                return true;
            }

            if (showPopup)
                Window_Popup.Show(new LocString("Localization_Events", "[SPEEDVISIT_TOOLATE]"), false);

            return false;
        }

        //--------------------------------------------------

        public virtual void Do_ReadData(SaveFile saveFile)
        {
            // A throwaway instance supplies the record save key, which is why D needs a
            // parameterless constructor.
            var d = new D();
            var key = d.Get_DataKey();
            this.scheduledVisits = ReadWriteUtility.Do_ReadData<D>(key, saveFile).ToList();
            // After the visit list is loaded, the manager's own savable fields are read under its
            // own key.
            ReadWriteUtility.Do_ReadData(Get_DataKey(), this, saveFile);
        }

        public virtual void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(scheduledVisits, saveFile);
            ReadWriteUtility.Do_WriteData(Get_DataKey(), this, saveFile);
        }

        public bool Get_CanVisitToday()
        {
            return get_HasBeenUnlocked() && get_CanVisitToday(false);
        }

        public bool Get_IsVisitingToday()
        {
            return isVisitingToday;
        }

        public virtual bool Get_HasVisitScheduled(int day)
        {
            foreach (var visit in scheduledVisits)
            {
                if (visit.Day == day) return true;
            }
            return false;
        }

        public virtual D Get_ScheduledVisit(int day)
        {
            foreach (var visit in scheduledVisits)
            {
                if (visit.Day == day) return visit;
            }
            return null;
        }

        /// <summary>
        /// Only future days are accepted; today or earlier is logged and refused. A day that
        /// already has a visit absorbs the new one through Do_Combine, and the incoming object is
        /// dropped.
        /// </summary>
        public virtual bool Do_ScheduleVisit(D visit)
        {
            if (!get_HasBeenUnlocked()) return false;
            if (Singleton<TimeManager>.Instance.CurrentDay >= visit.Day)
            {
                Debug.LogError($"{Singleton<TimeManager>.Instance.CurrentDay} >= {visit.Day}");
                return false;
            }

            foreach (var scheduledVisit in scheduledVisits)
            {
                if (scheduledVisit.Day == visit.Day)
                {
                    Debug.Log($"{Get_DataKey()}: combining visit");
                    scheduledVisit.Do_Combine(visit);
                    return true;
                }
            }

            Debug.Log($"{Get_DataKey()}: scheduling new visit");
            scheduledVisits.Add(visit);
            // Re-sorts after each addition so the list stays in day order.
            scheduledVisits = scheduledVisits.OrderBy(d => d.Day).ToList();

            return true;
        }

        /// <summary>
        /// Removes only the first visit on that day, which is the only one, because scheduling
        /// merges same-day visits.
        /// </summary>
        public virtual bool Do_CancelVisit(int day)
        {
            foreach (var scheduledVisit in scheduledVisits)
            {
                if (scheduledVisit.Day == day)
                {
                    scheduledVisits.Remove(scheduledVisit);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Also serves same-day requests that were never scheduled. It fails when the service is
        /// locked or it is past the latest visit time, and in that case it shows the too-late
        /// popup.
        /// </summary>
        public virtual bool Do_VisitToday(D visit)
        {
            if (!get_HasBeenUnlocked()) return false;
            if (!get_CanVisitToday(true)) return false;

            isVisitingToday = true;
            visitDataToday = visit;

            var visitTime = get_PreferredVisitTime();
            Debug.Log($"{Get_DataKey()}: visit at: {visitTime.Get_StringClockStyle()}");

            // do_Visit is not called now; it runs when game time reaches the chosen time.
            Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(visitTime, () => this.do_Visit(visit));
            return true;
        }

        /// <summary>
        /// Walks the sorted list, so it stops at the first later day. At most one visit, the one
        /// for today, is started and removed. Entries for earlier days are passed over and stay in
        /// the list.
        /// </summary>
        public virtual void On_StartOfDay(int day)
        {
            isVisitingToday = false;
            foreach (var scheduledVisit in scheduledVisits)
            {
                if (scheduledVisit.Day > day) return;
                if (scheduledVisit.Day >= day)
                {
                    Do_VisitToday(scheduledVisit);
                    // Removing inside the foreach is followed straight away by return, so the
                    // enumeration does not continue.
                    scheduledVisits.Remove(scheduledVisit);
                    return;
                }
            }
        }

        public virtual void On_EndOfDay(int day)
        { }
    }
}
