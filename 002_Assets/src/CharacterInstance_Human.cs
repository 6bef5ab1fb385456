/*
 * Serves as the base for human characters. It keeps the model typed as CharacterModel_Human,
 * leaves behaviour empty by default, and attaches the model to or detaches it from a horse anchor
 * for riding.
 */
namespace SELTAVEL
{
	public class CharacterInstance_Human : CharacterInstance
	{
		protected CharacterModel_Human humanModel;

		public override void Do_SetModel(CharacterModel characterModel)
		{
			base.Do_SetModel(characterModel);
			humanModel = characterModel as CharacterModel_Human;
		}
		public override void Do_OpenCasualDialogue()
		{
			UnityEngine.Debug.LogError("This should be overridden by another class, or you should use something like dialogueroutine");
		}
		public override void Do_StartBehaviour()
		{

		}

		public void Do_StartRiding(UnityEngine.Transform horseAnchor)
		{
			// Parenting the model to the anchor and zeroing its local position and rotation makes
			// it sit exactly on the anchor and move with the horse.
			CharacterModel.transform.parent = horseAnchor;
			CharacterModel.transform.localPosition = UnityEngine.Vector3.zero;
			CharacterModel.transform.localEulerAngles = UnityEngine.Vector3.zero;

			humanModel.Do_StartRiding();
		}
		public void Do_StopRiding()
		{
			// The model is unparented before Do_ResetCharacter is called.
			CharacterModel.transform.parent = null;
			CharacterModel.Do_ResetCharacter();
		}
	}
}
