/*
 * Runs the in-game clock. A coroutine started in Awake advances CurrentTime by one ten-minute step
 * every 1.5 multiplier-scaled seconds, and feeds the Sun a day progress each frame. After each
 * step it raises events, ends the day once the hour reaches 20 and otherwise fires due timed
 * tokens. Pausing flows from pauseTokenKeeper into IsTimePaused, which stops the routine's timer.
 * The day count is the only value written to save data. TimedActionTokenKeeper stores tokens made
 * through timedActionKeeper until they trigger or are cancelled.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Task = UnityEngine.Awaitable;
using MiriNor;

namespace SELTAVEL
{
    public class TimeManager : Singleton<TimeManager>
    {
        public const string dataKey = "timemanager";

        public const int dayStartHour = 6;
        public const int dayEndHour = 20;

        public const int minutesInHour = 60;
        public const int trueHoursInDay = 24;
        /// <summary>
        /// With the clock running from 6 to 20, a game day is 14 hours and the night is 10.
        /// </summary>
        public const int gameHoursInDay = dayEndHour - dayStartHour;
        public const int gameHoursInNight = trueHoursInDay - gameHoursInDay;
        public const int minutesPerStep = 10;
        /// <summary>
        /// 60 / 10 gives 6 steps per hour.
        /// </summary>
        public const int minuteStepsPerHour = minutesInHour / minutesPerStep;

        /// <summary>
        /// This gives 84 steps in a game day, 144 in a full day and 60 in the night.
        /// </summary>
        public const int minuteStepsPerGameDay = gameHoursInDay * minuteStepsPerHour;
        public const int minuteStepsPerDay = trueHoursInDay * minuteStepsPerHour;
        public const int minuteStepsPerNight = gameHoursInNight * minuteStepsPerHour;
        /// <summary>
        /// At multiplier 1 and unpaused, a full game day of 84 steps lasts 126 real seconds.
        /// </summary>
        public const float secondsPerMinutesStep = 1.5f;

        public static UnityEvent<bool> onTimePauseChange { get; private set; } = new UnityEvent<bool>();
        public static UnityEvent onTimeMultiplierChange { get; private set; } = new UnityEvent();
        public static UnityEvent onNewMinuteStep { get; private set; } = new UnityEvent();
        public static UnityEvent onNewHourStep { get; private set; } = new UnityEvent();
        public static UnityEvent<int> onStartOfDay { get; private set; } = new UnityEvent<int>();
        public static UnityEvent<int> onEndOfDay { get; private set; } = new UnityEvent<int>();

        [SerializeField]
        private Sun sun;

        [SerializeField]
        private EndOfDayScreen endOfDayScreen;

        /// <summary>
        /// Created in Awake with do_SetTimePaused as its callback, so pausing goes through the
        /// token keeper.
        /// </summary>
        public ActionTokenKeeper pauseTokenKeeper { get; private set; }
        public TimedActionTokenKeeper timedActionKeeper { get; private set; }
        public GameTime CurrentTime { get; private set; } = new GameTime();
        public bool IsTimePaused { get; private set; }
        public float TimeMultiplier { get; private set; }
        /// <summary>
        /// Built fresh from the day counter on every read, so changing the returned value does not
        /// change the stored day.
        /// </summary>
        public GameDate CurrentDate { get => new GameDate(currentDay.value); }
        public int CurrentDay { get => currentDay.value; }

        private SavableInt currentDay = new SavableInt("day");

        private Coroutine dayRoutine;
        private bool isInfiniteDay;

        /// <summary>
        /// The clock starts at day start and the day routine begins right away.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            pauseTokenKeeper = new ActionTokenKeeper(do_SetTimePaused);
            timedActionKeeper = new TimedActionTokenKeeper();

            CurrentTime = GameTime.DayStartTime;

            do_StartDayRoutine();
        }
        /// <summary>
        /// Code can read this without an instance: with no TimeManager it gives 1, and while paused
        /// it gives 0.
        /// </summary>
        public static float StaticTimeMultiplier
        {
            get
            {
                if (Instance == null) return 1;
                if (Instance.IsTimePaused) return 0;
                return Instance.TimeMultiplier;
            }
        }

        /// <summary>
        /// Random.Range with ints excludes the upper bound, so this returns hours 6 to 19.
        /// </summary>
        public static int Get_RandomHour()
        {
            return UnityEngine.Random.Range(dayStartHour, dayEndHour);
        }
        /// <summary>
        /// Returns steps 0 to 5, or 1 to 5 when zero is not allowed.
        /// </summary>
        public static int Get_RandomMinuteStep(bool canBeZero)
        {
            return UnityEngine.Random.Range(canBeZero ? 0 : 1, minuteStepsPerHour);
        }
        public static int Get_RandomMinute(bool canbeZero) // 0 or 10 min - 50 min
        {
            return Get_RandomMinuteStep(canbeZero) * minutesPerStep;
        }

        /// <summary>
        /// True only when strictly more than the given number of steps remain before the end of the
        /// day.
        /// </summary>
        public bool Get_MinuteStepsLeft(int minuteSteps)
        {
            return CurrentTime.Get_TimeSpan(GameTime.DayEndTime).Get_TotalMinuteSteps() > minuteSteps;
        }

        public float Get_DayProgress()
        {
            return get_DayProgress(0);
        }
        /// <summary>
        /// Restores the day counter if the save holds data under dataKey, then resets the clock to
        /// day start. An infinite day stops the routine and pins the clock at 13:00, the rounded
        /// midpoint of 6 and 20, with the sun at progress 0.5.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile, bool infiniteDay)
        {
            if (saveFile.Get_FirstSaveData(dataKey, out SaveFileData saveData))
            {
                ReadWriteUtility.Do_ReadData(this, saveData);
            }

            CurrentTime = GameTime.DayStartTime;

            isInfiniteDay = infiniteDay;
            if (infiniteDay == false) return;

            do_StopDayRoutine();

            CurrentTime = new GameTime(Mathf.RoundToInt(Mathf.Lerp(dayStartHour, dayEndHour, 0.5f)), 0);
            do_SetDayProgress(0.5f);
        }
        /// <summary>
        /// Only the current day is saved; the clock time is not written.
        /// </summary>
        public void Do_WriteData(SaveFile saveFile)
        {
            SaveFileData saveData = new SaveFileData(dataKey);

            currentDay.Do_Save(saveData);

            saveFile.Do_AddData(saveData);
        }
        /// <summary>
        /// Only increments the counter; nothing in this method restarts the clock or the day
        /// routine.
        /// </summary>
        public void Do_SetToNextDay()
        {
            currentDay.value++;
        }
        /// <summary>
        /// Assigns the multiplier and then notifies listeners. The routine's timer advances by
        /// deltaTime times this value, so while the value is 0 the clock stands still even when
        /// unpaused.
        /// </summary>
        public void Do_SetTimeMultiplier(float multiplier)
        {
            TimeMultiplier = multiplier;
            onTimeMultiplierChange?.Invoke();
        }
        /// <summary>
        /// Stops the running day routine and shows the given progress on the sun without changing
        /// CurrentTime.
        /// </summary>
        public void Do_SetFixedTime(float dayProgress)
        {
            if (dayRoutine != null)
            {
                StopCoroutine(dayRoutine);
            }

            do_SetDayProgress(dayProgress);
        }
        /// <summary>
        /// Called from do_AddMinuteStep once the hour reaches 20. It resets the multiplier to 1 and
        /// stops the routine. It does not advance the day.
        /// </summary>
        public void Do_EndDay()
        {
            Do_SetTimeMultiplier(1);

            if (dayRoutine != null)
            {
                StopCoroutine(dayRoutine);
            }

            GameDate currentDate = new GameDate(CurrentDate);

            GameDate nextDay = new GameDate(CurrentDate);
            nextDay.Do_AddDay();

            endOfDayScreen.Do_ShowEndOfDayScreen();
        }
        /// <summary>
        /// Waits frame by frame, first until the hour catches up and then until the minute step
        /// does. It returns at once if the clock is already at or past the target.
        /// </summary>
        public async Task Do_WaitUntill(GameTime time)
        {
            if (CurrentTime.Get_IsAfterOrSame(time)) return;

            while (CurrentTime.Hour < time.Hour)
            {
                await Task.NextFrameAsync();
            }
            while (CurrentTime.MinuteStep < time.MinuteStep)
            {
                await Task.NextFrameAsync();
            }
        }


        /// <summary>
        /// The hours since 6, plus the fractional step, are divided by 14. For example, 13:00 gives
        /// 7/14 = 0.5. Hour 9, step 3, halfway through the step gives (3 + 3.5/6)/14, about 0.256.
        /// </summary>
        private float get_DayProgress(float minuteStepProgress)
        {
            return (CurrentTime.Hour - dayStartHour + (CurrentTime.MinuteStep + minuteStepProgress) / minuteStepsPerHour) / gameHoursInDay;
        }
        private void do_SetTimePaused(bool isPaused)
        {
            IsTimePaused = isPaused;
            onTimePauseChange?.Invoke(isPaused);

        }
        private void do_SetDayProgress(float dayProgress)
        {
            sun.Do_SetDayProgress(dayProgress);
        }
        /// <summary>
        /// Listeners see the new time before the end-of-day check. The hour event fires when the
        /// step wraps to 0. Because the day ends before Do_CheckTriggers runs, tokens are never
        /// checked at hour 20 or later.
        /// </summary>
        private void do_AddMinuteStep()
        {
            CurrentTime.Do_IncreaseMinuteStep();

            onNewMinuteStep?.Invoke();
            if (CurrentTime.MinuteStep == 0)
            {
                onNewHourStep?.Invoke();
            }

            if (CurrentTime.Hour >= dayEndHour)
            {
                Do_EndDay();
                return;
            }

            timedActionKeeper.Do_CheckTriggers(CurrentTime);
        }

        /// <summary>
        /// Any running routine is stopped first, so two routines never advance the clock together.
        /// </summary>
        private void do_StartDayRoutine()
        {
            do_StopDayRoutine();
            dayRoutine = StartCoroutine(routine_Day());
        }
        private void do_StopDayRoutine()
        {
            if(dayRoutine != null)
            {
                StopCoroutine(dayRoutine);
            }
        }
        /// <summary>
        /// Each frame it pushes the in-between progress to the sun. Paused frames add nothing to
        /// the timer, and once 1.5 scaled seconds pass, one minute step is added.
        /// </summary>
        private IEnumerator routine_Day()
        {
            while (true)
            {
                float timer = 0;

                while (timer < secondsPerMinutesStep)
                {
                    do_SetDayProgress(get_DayProgress(timer / secondsPerMinutesStep));

                    if (IsTimePaused == false)
                    {
                        timer += Time.deltaTime * TimeMultiplier;
                    }

                    yield return null;
                }
                do_AddMinuteStep();

                yield return null;
            }
        }

        /// <summary>
        /// Waits a number of seconds scaled by StaticTimeMultiplier, so waiting stalls while time
        /// is paused. Each action is then invoked in order, skipping null entries.
        /// </summary>
        public IEnumerator Routine_InvokeAction(float time, params System.Action[] onComplete)
        {
            for (float timer = 0; timer < time; timer += Time.deltaTime * StaticTimeMultiplier)
            {
                yield return null;
            }

            if (onComplete == null) yield break;
            foreach (Action action in onComplete)
            {
                action?.Invoke();
            }
        }
        /// <summary>
        /// The target is the current time plus the given steps. A zero or negative count, or a
        /// target at or past day end, logs an error and never calls onComplete. Otherwise it waits
        /// until the clock reaches the target while unpaused.
        /// </summary>
        public IEnumerator Routine_WaitSteps(int minuteStepsToWait, Action onComplete)
        {
            if (minuteStepsToWait <= 0)
            {
                Debug.LogError($"Invalid minuteStepsToWait: {minuteStepsToWait}");
                yield break;
            }

            GameTime targetTime = new GameTime(CurrentTime.Hour, CurrentTime.MinuteStep);
            for (int i = 0; i < minuteStepsToWait; i++)
            {
                targetTime.Do_IncreaseMinuteStep();
            }

            if (targetTime.Get_IsAfterOrSame(GameTime.DayEndTime))
            {
                Debug.LogError($"Target time is after end of day: {targetTime.Get_StringClockStyle()}");
                yield break;
            }

            do
            {
                yield return null;
            } while (IsTimePaused || targetTime.Get_IsBeforeOrSame(CurrentTime) == false);

            onComplete?.Invoke();
        }
        /// <summary>
        /// Completes immediately if the time is already reached; otherwise it waits until the clock
        /// is at or past it while unpaused.
        /// </summary>
        public IEnumerator Routine_WaitUntill(GameTime time, Action onComplete)
        {
            if(CurrentTime.Get_IsAfterOrSame(time))
            {
                onComplete?.Invoke();
                yield break;
            }

            do
            {
                yield return null;
            } while (IsTimePaused || CurrentTime.Get_IsAfterOrSame(time) == false);

            onComplete?.Invoke();
        }
        /// <summary>
        /// Counts changes of MinuteStep after the call and needs one more than requested. For
        /// example, 2 waits for 3 changes and reports 0, 1/3 and 2/3, then 1 before onComplete.
        /// </summary>
        public IEnumerator Routine_WaitSteps(int minuteStepsToWait, Action<float> lerpCallback, Action onComplete)
        {
            minuteStepsToWait += 1;
            int stepsWaited = 0;

            int lastMinuteStep = CurrentTime.MinuteStep;

            lerpCallback?.Invoke(0);
            while (true)
            {
                yield return null;

                if (lastMinuteStep != CurrentTime.MinuteStep)
                {
                    lastMinuteStep = CurrentTime.MinuteStep;
                    stepsWaited += 1;

                    if(stepsWaited == minuteStepsToWait)
                    {
                        break;
                    }
                    lerpCallback?.Invoke(stepsWaited / (float)minuteStepsToWait);
                }
            }
            lerpCallback?.Invoke(1);

            onComplete?.Invoke();
        }

        /// <summary>
        /// An awaitable form of Routine_InvokeAction's wait: seconds are scaled and frozen while
        /// paused.
        /// </summary>
        public async Task Await_Wait(float seconds)
        {
            for (float timer = 0; timer < seconds; timer += Time.deltaTime * StaticTimeMultiplier)
            {
                await Task.NextFrameAsync();
            }
        }
    }

    /// <summary>
    /// A one-shot action bound to a game time. Triggering sets isCancelled, so a later Do_Cancel
    /// does nothing and does not report back to the keeper.
    /// </summary>
    public class TimedActionToken
    {
        private GameTime triggerTime;
        private bool isCancelled;

        private Action onTriggered;
        private Action<TimedActionToken> onCancelled;

        public TimedActionToken(GameTime triggerTime, Action onTriggered, Action<TimedActionToken> onCancelled)
        {
            this.triggerTime = triggerTime;
            isCancelled = false;
            this.onTriggered = onTriggered;
            this.onCancelled = onCancelled;
        }

        /// <summary>
        /// Fires when the given time is at or after the trigger time, and returns true so the
        /// keeper can drop the token.
        /// </summary>
        public bool Do_CheckTrigger(GameTime time)
        {
            if (time.Get_IsBefore(triggerTime)) return false;

            isCancelled = true;
            onTriggered?.Invoke();
            return true;
        }
        public void Do_Cancel()
        {
            if (isCancelled) return;
            isCancelled = true;
            onCancelled?.Invoke(this);
        }
        /// <summary>
        /// Cancels the token and clears the caller's variable, so a null reference is accepted and
        /// a second call does nothing.
        /// </summary>
        public static void Do_Cancel(ref TimedActionToken token)
        {
            if (token == null) return;
            token.Do_Cancel();
            token = null;
        }
    }
    /// <summary>
    /// Holds pending tokens; a token leaves the set when it triggers during a check or when it is
    /// cancelled.
    /// </summary>
    public class TimedActionTokenKeeper
    {
        private HashSet<TimedActionToken> checkTokens = new HashSet<TimedActionToken>();
        private HashSet<TimedActionToken> tokens = new HashSet<TimedActionToken>();
        public TimedActionToken Get_TimedAction(GameTime triggerTime, Action triggerAction)
        {
            TimedActionToken token = new TimedActionToken(triggerTime, triggerAction, on_Cancelled);
            tokens.Add(token);
            return token;
        }
        public void Do_CheckTriggers(GameTime time)
        {
            // Iterates over a copy, so triggered actions can add or cancel tokens without changing
            // the set being enumerated.
            checkTokens = tokens.ToHashSet();
            foreach (TimedActionToken token in checkTokens)
            {
                if (token.Do_CheckTrigger(time))
                {
                    tokens.Remove(token);
                }
            }
        }

        private void on_Cancelled(TimedActionToken token)
        {
            if (token == null) return;

            tokens.Remove(token);
        }
    }
}
