/*
 * Serializable record of one notification: its day, its type (stored as an int and exposed as
 * NotificationType), and its localized text. FocusPoint and FocusZoom are auto-properties without
 * SerializeField, so Unity's serializer stores only day, type and text.
 */
using UnityEngine;

namespace SELTAVEL
{
    [System.Serializable]
    public class Notification
    {
        [SerializeField]
        int day;
        [SerializeField]
        int type;
        [SerializeField]
        LocString text;

        public int Day => day;
        public GameDate Date => new GameDate(day);
        public NotificationType Type => (NotificationType)type;
        public LocString Text => text;
        public Transform FocusPoint { get; private set; }
        public float? FocusZoom { get; private set; }

        public Notification(int day, NotificationType type, LocString text)
        {
            this.day = day;
            this.type = (int)type;
            this.text = text;
        }
        public Notification(int day, NotificationType type, LocString text, Transform focusPoint, float? focusZoom)
        {
            this.day = day;
            this.type = (int)type;
            this.text = text;
            FocusPoint = focusPoint;
            FocusZoom = focusZoom;
        }
    }
}
