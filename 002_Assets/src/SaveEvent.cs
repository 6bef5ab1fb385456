/*
 * Serializable event definition with read-only properties, built either by copying each field of
 * an event node or from explicit values.
 */
namespace SELTAVEL
{
	using UnityEngine;
	using System;

    [Serializable]
    public class SaveEvent
    {
        [SerializeField]
        private string identifier;
        /// <summary>
        /// Integer form of the event type; GameEvent copies it into its savable enum.
        /// </summary>
        [SerializeField]
        private int type;
        [SerializeField]
        private int requiredExperience;
        [SerializeField]
        private int weight;
        /// <summary>
        /// Days an event stays active from its start day before the event manager removes it.
        /// </summary>
        [SerializeField]
        private int duration;
        [SerializeField]
        private int cost;
        /// <summary>
        /// Integer points; the event manager sums them and scales by 0.01 for its multiplier.
        /// </summary>
        [SerializeField]
        private int percentage;
        [SerializeField]
        private string title;
        [SerializeField]
        private string description;

        public string Identifier => identifier;
        public int Type => type;
        public int RequiredExperience => requiredExperience;
        public int Weight => weight;
        public int Duration => duration;
        public int Cost => cost;
        public int Percentage => percentage;
        public string Title => title;
        public string Description => description;

		public SaveEvent(EventNode eventNode)
        {
			// The node's AppIdentifier becomes the identifier that EventPool.Get_Event matches
			// against.
			this.identifier = eventNode.AppIdentifier;
			this.type = eventNode.Type;
			this.requiredExperience = eventNode.RequiredExperience;
			this.weight = eventNode.Weight;
			this.duration = eventNode.Duration;
            this.cost = eventNode.Cost;
            this.percentage = eventNode.Percentage;
            this.title = eventNode.Title;
            this.description = eventNode.Description;
        }

        public SaveEvent(int type, int requiredExperience, int weight, int duration, int cost, int percentage, string title, string description)
        {
            // The identifier is the current local time, formatted as text.
            this.identifier = System.DateTime.Now.ToString();
            this.type = type;
            this.requiredExperience = requiredExperience;
            this.weight = weight;
            this.duration = duration;
            this.cost = cost;
            this.percentage = percentage;
            this.title = title;
            this.description = description;
        }
    }
}
