/*
 * Serves as the base for hired staff. It holds the hired employee's data and always reports an
 * info window. It provides two helpers for subclasses: one shows an error that waits for the
 * player to press the character, speaks, and then despawns; the other schedules a callback a
 * number of game minute steps ahead through the TimeManager's timed-action keeper.
 */
namespace SELTAVEL
{
	public abstract class CharacterInstance_Employee : CharacterInstance_Human
	{
		#region variables
		private EmployeeData_Hired employeeData;
		public EmployeeData_Hired EmployeeData => employeeData;
		#endregion

		#region public virtual
		public virtual void Do_SetEmployeeData(EmployeeData_Hired employeeData)
		{
			this.employeeData = employeeData;
		}
		public override bool Get_HasInfoWindow()
		{
			return true;
		}
		#endregion

		#region protected
		protected void do_DisplayError(LocString errorDialogue)
		{
			// A red exclamation and a priority dialogue mark the error, and the character is made
			// pressable so the player can take it in.
			CharacterModel.Do_SetExclemationState(ExclemationState.Red);
			priorityDialogue = new Dialogue(errorDialogue);
			CharacterModel.Do_SetInteractable(true);
			CharacterModel.Do_SetOnPressed(() =>
			{
				// On press, interaction is disabled so the sequence cannot restart. The camera
				// focuses, the character turns, 0.5 seconds pass, and then the error is spoken.
				// When the dialogue ends, the exclamation is cleared and the character despawns.
				CharacterModel.Do_SetInteractable(false);
				MiriNor.Singleton<MiriNor.CameraControls>.Instance.Do_LookAtTransform(CharacterModel.transform, 0.9f);
				do_TurnToCamera(() =>
				{
					do_Delay(0.5f, () =>
					{
						MiriNor.Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this,
							new Dialogue(errorDialogue),
							() =>
							{
								CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
								Do_Despawn();
							});
					});
				});
			});
		}

		protected void sim_WaitMinuteSteps(int minuteSteps, bool becomeInvisible, System.Action onComplete)
		{
			// When hidden, onComplete is wrapped so visibility is restored before the caller's
			// callback runs.
			if (becomeInvisible)
			{
				CharacterModel.Do_SetVisible(false);

				System.Action oldOnComplete = onComplete;
				onComplete = () =>
				{
					CharacterModel.Do_SetVisible(true);
					oldOnComplete?.Invoke();
				};
			}

			// Any pending timed action is cancelled first, so each character keeps only one
			// scheduled wait at a time.
			timedActionToken?.Do_Cancel();
			// The end time is the current hour and minute step plus minuteSteps.
			GameTime endTime = new GameTime(MiriNor.Singleton<TimeManager>.Instance.CurrentTime.Hour, MiriNor.Singleton<TimeManager>.Instance.CurrentTime.MinuteStep);
			endTime.Do_AddMinuteSteps(minuteSteps);
			timedActionToken = MiriNor.Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(endTime, onComplete);
		}
		#endregion
	}
}
