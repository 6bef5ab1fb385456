/*
 * Runs a lawnmower. It is placed at its spawn point and, after 5 seconds, drives to its start
 * point. It then repeatedly paths to any grass cell, waits, and removes the grass there. It
 * returns when no grass is left, a path fails, or the hour reaches 15, and the return ends with it
 * facing and moving onto the spawn point.
 */
using System.Linq;

namespace SELTAVEL
{
	public class CharacterInstance_Lawnmower : CharacterInstance
	{
		private CharacterModel_Lawnmower lawnmowerModel;

		private UnityEngine.Transform spawnPoint;
		private UnityEngine.Transform startPoint;


		#region CharacterInstance overrides
		public override void Do_SetModel(CharacterModel characterModel)
		{
			base.Do_SetModel(characterModel);
			lawnmowerModel = characterModel as CharacterModel_Lawnmower;
		}
		#endregion compulsory overrides

		#region local methods
		/// <summary>
		/// Both transforms are stored here, and the behaviour methods rely on them being set before
		/// Do_StartBehaviour runs.
		/// </summary>
		public void Do_Spawn(UnityEngine.Transform spawnPoint, UnityEngine.Transform startPoint)
		{
			this.spawnPoint = spawnPoint;
			this.startPoint = startPoint;
			do_SnapToSpawnPoint();
		}
		#endregion local methods

		#region async behaviour
		public async override void Do_StartBehaviour()
		{
			await MiriNor.Singleton<TimeManager>.Instance.Await_Wait(5f);
			await lawnmowerModel.Do_MoveTowards(startPoint.position);
			do_LookForGrass();
		}
		#endregion async behaviour

		public override void Do_OpenCasualDialogue() { }




		#region private
		private void do_SnapToSpawnPoint()
		{
			CharacterModel.transform.position = spawnPoint.position;
			CharacterModel.transform.forward = spawnPoint.forward;
		}

		private async void do_LookForGrass()
		{
			System.Collections.Generic.IEnumerable<UnityEngine.Vector2Int> grassPositions = MiriNor.Singleton<GrassManager>.Instance.Get_GrassPositions();
			if (FrankUtility.Get_IsEmptyCollection(grassPositions))
			{
				do_GoBack();
				return;
			}
			// All grass positions are passed as path targets; on failure, an error is logged and
			// the mower heads home.
			if (!await CharacterModel.Do_FindAndFollowPathAsync(grassPositions.ToArray()))
			{
				UnityEngine.Debug.LogError("Lawnmower encountered an error looking for grass");
				do_GoBack();
				return;
			}

			// The pro model waits 0.375 seconds instead of 0.5. The wait happens once before
			// removal, and a second time only when grass was actually removed.
			float waitTime = lawnmowerModel.IsProLawnmower ? 0.375f : 0.5f;
			await MiriNor.Singleton<TimeManager>.Instance.Await_Wait(waitTime);

			UnityEngine.Vector2Int currentPosition = CharacterModel.Get_GridPosition();
			if (MiriNor.Singleton<GrassManager>.Instance.Do_RemoveGrass(currentPosition))
			{
				await MiriNor.Singleton<TimeManager>.Instance.Await_Wait(waitTime);
			}

			// The hour is checked after every cycle, and each cycle starts the next by calling
			// do_LookForGrass again.
			if (MiriNor.Singleton<TimeManager>.Instance.CurrentTime.Hour >= 15) do_GoBack();
			else do_LookForGrass();
		}

		private async void do_GoBack()
		{
			UnityEngine.Vector2Int currentPosition = CharacterModel.Get_GridPosition();
			UnityEngine.Vector2Int basePosition = MiriNor.Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(startPoint.position);

			// Pathing is skipped if the mower already stands on the start point's grid cell.
			if (currentPosition != basePosition)
			{
				if (!await CharacterModel.Do_FindAndFollowPathAsync(new UnityEngine.Vector2Int[] { basePosition }))
				{
					UnityEngine.Debug.LogError("Lawnmower encountered an error looking for basestation");
					// If the path home fails, the mower is snapped back to the spawn point
					// instead.
					do_SnapToSpawnPoint();
					return;
				}
			}

			// The mower first turns to face the spawn point's forward direction, then moves onto
			// the spawn point.
			await CharacterModel.Do_TurnAsync(CharacterModel.transform.position + spawnPoint.forward);
			await lawnmowerModel.Do_MoveTowards(spawnPoint.position);
		}
		#endregion private
	}
}
