/*
 * Base for axis labels: it holds the label text, and subclasses override Do_SetPosition to place
 * it along their own axis, since the base version does nothing.
 */
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public abstract class GraphChart_Legend : MonoBehaviour
    {
        [SerializeField] protected RectTransform thisRectT;
        [SerializeField] private TextMeshProUGUI text;

        public virtual void Do_SetPosition(float position) { }

        public void Do_SetText(string text)
        {
            this.text.text = text;
        }
    }
}
