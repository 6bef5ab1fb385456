/*
 * Shows one quest as a title above one row per objective, with the rows taken from a pool.
 * Do_SetListing fills the rows and Do_CalculateSize then sizes them to their text.
 * Do_CheckIsQuestDone polls every row, which also keeps each row's colour current.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SELTAVEL 
{
    public class QuestListing : MonoBehaviour, IRecyclable 
    {
    	[SerializeField] private TextMeshProUGUI questText;
        [SerializeField] private RectTransform questTextRectT;
        [SerializeField] private QuestStepListing stepListingPrefab;
        [SerializeField] private SimpleLayout stepListingLayout;

        public Quest quest { get; private set; }

        List<QuestStepListing> stepListings = new List<QuestStepListing>();


        // METHODS
        public void Do_SetListing(Quest quest)
        {
            this.quest = quest;
            questText.text = quest.questName.Get_String();

            //Setup objectives
            Recycler.MatchCount(quest.objectiveCount, ref stepListings, stepListingPrefab, stepListingLayout.RectTransform);
            stepListingLayout.BuildLayout();

            for (int i = 0; i < stepListings.Count; i++)
                stepListings[i].Do_SetListing(quest.objectives.ElementAt(i));
        }

        public void Do_CalculateSize()
        {
            // Rows are sized before the title and the layout so that BuildLayout uses their new
            // heights.
            for (int i = 0; i < stepListings.Count; i++)
                stepListings[i].Do_CalculateSize();

            // The title height follows its text plus 10 units of padding: a preferredHeight of 32
            // gives 42.
            questTextRectT.sizeDelta = new Vector2(questTextRectT.sizeDelta.x, questText.preferredHeight + 10f);

            stepListingLayout.BuildLayout();
        }

        public bool Do_CheckIsQuestDone()
		{
            bool done = true;

            // Every row is checked with no early exit, so each row updates its colour. An
            // unfinished optional row doesn't block completion, and a quest with no rows counts as
            // done.
            foreach (QuestStepListing qsl in stepListings)
            {
                if (!qsl.Do_CheckIsStepDone())
                {
                    if(!qsl.objective.isOptional)
                        done = false;
                }
            }

            return done;
		}

        public void Recycle()
        {
            quest = null;
            // Hands the step rows back to the Recycler so a later listing can reuse them.
            Recycler.Store(ref stepListings);
        }
    }
}
