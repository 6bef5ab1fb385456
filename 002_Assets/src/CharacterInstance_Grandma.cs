/*
 * Runs a grandma visit. It logs the visit and builds the opening dialogue from the visit reason,
 * where only Bailout has content, offering yes and no answers. Any other reason logs an error and
 * shows a red error line. A response callback records the player's choice, and when the dialogue
 * finishes, choosing yes triggers the bailout.
 */
namespace SELTAVEL
{
	public class CharacterInstance_Grandma : CharacterInstance_Human
	{
        #region variables
		private GrandmaVisitReason visitReason;
        #endregion

        #region public
        public void Do_SetVisitReason(GrandmaVisitReason visitReason)
        {
            this.visitReason = visitReason;
        }
        #endregion

        #region public override
        public override void Do_StartBehaviour()
        {
            MiriNor.Singleton<ScheduleManager_Grandma>.Instance.Do_LogVisit();

            Dialogue startDialogue = null;
            ExclemationState exclemation = ExclemationState.NONE;
			// Both lambdas capture this variable: the option callback writes it and the completion
			// callback reads it, so the choice must be recorded before completion fires.
			DialogueOption selectedOption = null;

			DialogueOption bailOutYesOption = new DialogueOption(
				new LocString("Localization_Grandma", "[GRANDMA_VISIT_BAILOUT_YES_OPTION]"),
				new Dialogue(
					new LocString("Localization_Grandma", "[GRANDMA_VISIT_BAILOUT_YES_RESPONSE]")
				)
			);

			// Both options are built for every reason but attached only in the Bailout branch.
			DialogueOption bailOutNoOption = new DialogueOption(
				new LocString("Localization_Grandma", "[GRANDMA_VISIT_BAILOUT_NO_OPTION]"),
				new Dialogue(
					new LocString("Localization_Grandma", "[GRANDMA_VISIT_BAILOUT_NO_RESPONSE]")
				)
			);

			if (visitReason == GrandmaVisitReason.Bailout)
			{
				startDialogue = new Dialogue(
						new LocString("Localization_Grandma", "[GRANDMA_VISIT_BAILOUT_DIALOGUE]")
					);
				startDialogue.playerResponses.Add(bailOutYesOption);
				startDialogue.playerResponses.Add(bailOutNoOption);
				
				exclemation = ExclemationState.Orange;
			}
			else
			{
				UnityEngine.Debug.LogError("Unknown grandma visit reason: " + visitReason.ToString());
				startDialogue = new Dialogue(
						new LocString("Localization", "[ERROR]")
					);
				exclemation = ExclemationState.Red;
			}


			// send dialogue
			Do_DialogueRoutine(
				startDialogue,
				exclemation,
				() =>
				{
					// This is a reference comparison against the option object created above, so
					// only that exact instance triggers the bailout.
					if (selectedOption == bailOutYesOption)
						MiriNor.Singleton<ScheduleManager_Grandma>.Instance.Do_Bailout();
				},
				(DialogueOption option) => { selectedOption = option; }
			);
        }

        public override void Do_OpenCasualDialogue() { }
        #endregion
	}
}
