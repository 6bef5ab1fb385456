/*
 * Represents a trainer employee. It counts today's riding blocks across all fields, capped at
 * four, answers casual talk with a busy line, and opens the employee window for info.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class CharacterInstance_Employee_Trainer : CharacterInstance_Employee
	{
		#region public
		public int Get_RideBlocksToday()
		{
			// Blocks are summed field by field, and the loop stops once the total reaches 4. The
			// result can still exceed 4: for example, 3 from one field plus 2 from the next
			// returns 5.
			const int maxBlocks = 4;

			int blocks = 0;
			foreach (Instance_Field field in MiriNor.Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Field>())
			{
				blocks += RideBlock.Get_TrainerBlocks(EmployeeData, field.Get_RideBlocks());
				if (blocks >= maxBlocks) break;
			}
			
			return blocks;
		}
		#endregion

		#region public override
		public override void Do_OpenCasualDialogue()
		{
			Dialogue d = new Dialogue(
					new LocString("Localization_Employees", "[EMPLOYEE_CASUAL_BUSY_TRAINER]")
				);

            MiriNor.Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, d);
		}

		public override void Do_OpenInfoWindow()
		{
			MiriNor.Singleton<WindowManager>.Instance.Do_AddWindow<Window_Employee>()
				.Do_SetWindow(this);
		}
		#endregion

		public void On_Presseddd()
		{
			// This focuses the camera on the trainer at 0.8 before opening the employee window.
			MiriNor.Singleton<MiriNor.CameraControls>.Instance.Do_LookAtTransform(this.CharacterModel.transform, 0.8f);

            MiriNor.Singleton<WindowManager>.Instance.Do_AddWindow<Window_Employee>()
                .Do_SetWindow(this);
		}
	}
}
