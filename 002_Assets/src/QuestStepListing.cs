/*
 * Shows one quest objective as a text row that changes colour when the objective is complete.
 * QuestListing fills it, sizes it and polls it through Do_CheckIsStepDone.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class QuestStepListing : MonoBehaviour, IRecyclable
    {
        [SerializeField] private TextMeshProUGUI stepText;
        [SerializeField] private RectTransform stepTextRectT;
        [SerializeField] private RectTransform thisRectT;

        [SerializeField] private Color doneColor;
        [SerializeField] private Color defaultColor;

        private bool isDone;

        public QuestObjective objective { get; private set; }

        public void Do_SetListing(QuestObjective objective)
        {
            this.objective = objective;
            string text = "- ";
            text += objective.objectiveText.Get_String();

            if (objective.isOptional)
                text += " (optioneel)";

            stepText.text = text;
            // Rows start uncoloured and not done, so a reused row from the pool carries no state
            // from its last objective.
            stepText.color = defaultColor;

            isDone = false;
        }

        public void Do_CalculateSize()
        {
            // The text height is its preferred height plus 10, and the row takes that same height.
            stepTextRectT.sizeDelta = new Vector2(stepTextRectT.sizeDelta.x, stepText.preferredHeight + 10f);
            thisRectT.sizeDelta = new Vector2(thisRectT.sizeDelta.x, stepTextRectT.sizeDelta.y);
        }

        public bool Do_CheckIsStepDone()
        {
            bool prevIsDone = isDone;
            isDone = objective.Get_IsComplete();

            // The colour is written only when the completion state changes between polls.
            if (prevIsDone != isDone)
                stepText.color = isDone ? doneColor : defaultColor;

            return isDone;
        }

        public void Recycle()
        {
            objective = null;
            isDone = false;
        }
    }
}
