/*
 * Serializable store of event definitions: Do_SaveEvents rebuilds the array from event nodes, and
 * Get_Event looks one up by identifier.
 */
namespace SELTAVEL
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	[System.Serializable]
	public class EventPool
	{
		[SerializeField]
		private SaveEvent[] events = new SaveEvent[0];

		public static EventPool Instance { get; private set; }

		public bool Get_Events(out SaveEvent[] events)
		{
			events = this.events;
			return true;
		}

		/// <summary>
		/// Linear search; returns the first match, or null and false when none matches.
		/// </summary>
		public bool Get_Event(string eventID, out SaveEvent saveEvent)
		{
			for (int i = 0; i < events.Length; i++)
			{
				if (events[i].Identifier == eventID)
				{
					saveEvent = events[i];
					return true;
				}
			}

			saveEvent = null;
			return false;
		}

		public bool Do_SaveEvents(IEnumerable<EventNode> eventNodes)
		{
			// Null input gives an empty array.
			eventNodes ??= new EventNode[0];

			events = new SaveEvent[eventNodes.Count()];
			for (int i = 0; i < events.Length; i++)
			{
				events[i] = new SaveEvent(eventNodes.ElementAt(i));
			}
			
			return true;
		}
	}
}
