/*
 * Describes one planned event through savable fields for its ID, start day, definition identifier,
 * type, stored value and trigger flag, and keeps the definition itself in memory. The event
 * manager reads that cached SaveEvent for duration and percentage, and Get_Percentage turns
 * integer points into fractions.
 */
namespace SELTAVEL
{
    using MiriNor;
    using UnityEngine;

    /// <summary>
    /// An object that is stored by the event manager.
    /// Contains the type, value and start-day of the event.
    /// </summary>
    public class GameEvent : ReadWriteSaveData
    {
        public const string dataKey = "event";
        public const string eventIdKey = "eventid";
        public const string hasBeenTriggeredKey = "triggered";

        private const float percentageMultiplier = 0.01f;      // 50 -> 0.5f

        /// <summary>
        /// Set only by the constructor that takes a SaveEvent and is not a savable field, so an
        /// event built any other way reports no SaveEvent.
        /// </summary>
        private SaveEvent cachedSaveEvent;

        public override string Get_DataKey()
        {
            return dataKey;
        }

        public SavableID    ID            { get; private set; } = new();
        public SavableInt   StartDay      { get; private set; } = new("day");
        public SavableString    EventID       { get; private set; } = new(eventIdKey, "");
        public SavableEnum<EventType> Type          { get; private set; } = new("type");
        public SavableInt   Value         { get; private set; } = new("value");
        public SavableBool  HasBeenTriggered { get; private set; } = new(hasBeenTriggeredKey, false);
        

        public GameEvent() {}

        /// <summary>
        /// A new event gets a fresh ID from the generator, and Value starts at 0.
        /// </summary>
        public GameEvent(int startDay, SaveEvent saveEvent)
        {
            ID.IdValue = SingletonCreator<IDGenerator>.Instance.Get_NewID();
            StartDay.value = startDay;
            EventID.value = saveEvent.Identifier;
            cachedSaveEvent = saveEvent;
            Type.value = saveEvent.Type;
            Value.value = 0;
        }

        /// <summary>
        /// Rebuilds an event from stored values, with the type given in its integer form.
        /// </summary>
        public GameEvent(ID id, int startDay, string eventID, int type, int savedValue)
        {
            ID.IdValue = id;
            StartDay.value = startDay;
            EventID.value = eventID;
            Type.value = type;
            Value.value = savedValue;
        }

        public bool Get_SaveEvent(out SaveEvent saveEvent)
        {
            saveEvent = cachedSaveEvent;
            return saveEvent != null;
        }

        public void Do_SetSavedValue(int value)
        {
            Value.value = value;
        }

        /// <summary>
        /// Example: 125 gives 1.25 and -20 gives -0.2.
        /// </summary>
        public static float Get_Percentage(int value)
        {
            return value * percentageMultiplier;
        }
    }
}
