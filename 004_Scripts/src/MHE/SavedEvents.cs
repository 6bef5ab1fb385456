/*
 * Serializable store of pending events; each event has a type, a description and string key/value
 * pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MiriNor.MHE
{
    /// <summary>
    /// Events waiting to be sent, kept in a save file.
    /// </summary>
    [Serializable]
    public class SavedEvents
    {
        public List<MHEvent> savedEvents = new List<MHEvent>();
    }

    [Serializable]
    public class MHEvent
    {
        public string Type;
        public string Description;
        [SerializeField] private List<EventValue> values = new List<EventValue>();

        public IEnumerable<EventValue> Values
        {
            get => values;
            // The setter copies into a new list and turns null into an empty one, so later changes
            // to the passed sequence never reach the stored values.
            set => values = value == null ? new List<EventValue>() : new List<EventValue>(value);
        }
    }

    [Serializable]
    public class EventValue
    {
        public string Key;
        public string Value;
    }
}
