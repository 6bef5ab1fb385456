/*
 * Shows one saved event's type, title, description, required experience, weight, duration, cost
 * and percentage, and passes that event to a callback when its send button is pressed.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_EventDashboard_Listing : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI typeText;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private TextMeshProUGUI requiredExpText;
        [SerializeField] private TextMeshProUGUI weightText;
        [SerializeField] private TextMeshProUGUI durationText;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private TextMeshProUGUI percentagePointsText;
        [SerializeField] private MH_Button sendButton;

        private SaveEvent saveEvent;
        private Action<SaveEvent> onSendEvent;

        private void Awake()
        {
            sendButton.onInteracted.AddListener(on_SendEvent);
        }

        public void Do_SetListing(SaveEvent saveEvent, Action<SaveEvent> onSendEvent)
        {
            this.saveEvent = saveEvent;
            this.onSendEvent = onSendEvent;
            // Type is cast to EventType, so the text shows the enum member's name, or the bare
            // number if no member matches.
            typeText.text = ((EventType)saveEvent.Type).ToString();
            titleText.text = saveEvent.Title.ToString();
            descriptionText.text = saveEvent.Description.ToString();
            requiredExpText.text = saveEvent.RequiredExperience.ToString();
            weightText.text = saveEvent.Weight.ToString();
            durationText.text = saveEvent.Duration.ToString();
            costText.text = saveEvent.Cost.ToString();
            // Adds a trailing percent sign, so 15 is shown as "15%".
            percentagePointsText.text = saveEvent.Percentage.ToString() + "%";
        }

        private void on_SendEvent()
        {
            // Does nothing until Do_SetListing has supplied a callback.
            onSendEvent?.Invoke(saveEvent);
        }
    }
}
