/*
 * Runs an idle dog as a loop that repeats itself. Each behaviour start rolls for sleep, a wander
 * or a straight run over walkable grid cells, and falls back to a random model action if none of
 * those starts. Every branch ends in do_WaitBeforeSimulation, which waits 0.5 to 2 seconds and
 * calls Do_StartBehaviour again. Walking and running build PathNode lists by probing walkability
 * through the PathFinding singleton, and they commit only when at least three steps were found.
 * Begging blocks interaction while its animation plays, and pressing the dog opens the dog context
 * menu.
 */
namespace SELTAVEL
{
	public class CharacterInstance_Dog : CharacterInstance
	{
		#region variables
		private CharacterModel_Dog dogModel;
		public CharacterModel_Dog DogModel => dogModel;
		#endregion

		#region override
		/// <summary>
		/// Dog model always has to be of Dog type
		/// </summary>
		public override void Do_SetModel(CharacterModel characterModel)
		{
			base.Do_SetModel(characterModel);
			// The as cast leaves dogModel null if the model is not a CharacterModel_Dog, and every
			// later dogModel call depends on it being set.
			dogModel = characterModel as CharacterModel_Dog;
		}

		public override void Do_OpenCasualDialogue() {}
		public override void Do_StartBehaviour()
		{
			// The conditions short-circuit, so a simulation runs only when its roll succeeds.
			// Range(0, 9) picks from 0 to 8, so this roll is 1 in 9. A simulation returns true
			// once movement has started, which skips the remaining branches.
			if (UnityEngine.Random.Range(0, 9) == 3 && do_SleepSimulation()) return;
			if (MiriNor.FrankRandom.Get_CoinFlip() && do_WalkSimulation()) return;
			if (MiriNor.FrankRandom.Get_CoinFlip() && do_RunSimulation()) return;

			// This is the fallback when no movement was started; the action's completion callback
			// resumes the wait loop.
			dogModel.Do_PlayRandomDogAction(do_WaitBeforeSimulation);
		}

		public void Do_PlayBeg()
		{
			// The hearts play one second after the beg starts, on their own coroutine, independent
			// of the animation's completion.
			MiriNor.Coroutines.PlayCoroutine(
				MiriNor.Singleton<TimeManager>.Instance.Routine_InvokeAction(
					1f,
					dogModel.Particles.Do_PlayHearts
				)
			);

			// Interaction stays off for the whole beg and is turned back on in the completion
			// callback before the loop resumes.
			dogModel.Do_SetInteractable(false);

			dogModel.Do_PlayDogAction(
				CharacterModel_Dog.ActionType.Beg, true,
				() =>
				{
					dogModel.Do_SetInteractable(true);
					do_WaitBeforeSimulation();
				}
			);
		}

		public override void On_Pressed()
		{
			MiriNor.Singleton<DogContextMenu>.Instance.Do_ShowContextMenu(this);
		}
		#endregion

		#region private
		private void do_WaitBeforeSimulation()
		{
			// The wait is run as the model's Behaviour routine, and its end calls
			// Do_StartBehaviour, which closes the loop.
			System.Collections.IEnumerator waitRoutine = MiriNor.Singleton<TimeManager>.Instance.Routine_InvokeAction(
				UnityEngine.Random.Range(0.5f, 2f),
				Do_StartBehaviour
			);

			dogModel.Do_PlayRoutine(CharacterModel.RoutineType.Behaviour, waitRoutine);
		}
		private bool do_SleepSimulation()
		{
			return false;
		}
		private bool do_WalkSimulation()
		{
			const int minMoveSteps = 3;
			// Integer Range excludes the maximum, so the walk attempts between 3 and 14 steps.
			int moveSteps = UnityEngine.Random.Range(minMoveSteps, 15);

			UnityEngine.Vector2Int position = dogModel.Get_GridPosition();
			// Direction indices run clockwise from up: 0 is up, 2 is right, 4 is down and 6 is
			// left; odd values are diagonals.
			int direction = UnityEngine.Random.Range(0, 8);

			System.Collections.Generic.List<int> tryList = new System.Collections.Generic.List<int>();
			System.Collections.Generic.List<PathNode> path = new System.Collections.Generic.List<PathNode>();

			// local function for inner loop
			bool get_NewPosition()
			{
				// This tries the candidates in order and takes the first whose neighbouring cell
				// is walkable. It updates the captured direction and position so the next step
				// continues from there. For a diagonal, only the target cell is checked, not the
				// two side cells that get_IsStepFree checks.
				do_FillTryList();

				for (int i = 0; i < tryList.Count; i++)
				{
					int newDirection = get_Direction8Wrapped(tryList[i]);
					UnityEngine.Vector2Int newPosition = position + get_Direction8ToVector(newDirection);
					if (!get_IsPositionFree(newPosition)) continue;

					direction = newDirection;
					position = newPosition;
					path.Add(new PathNode(true, position.x, position.y, 0));
					return true;
				}

				return false;
			}

			// local calculater for tryList in get_NewPosition()
			void do_FillTryList()
			{
				// The candidate order is built as follows. First comes a slight turn of ±1 or ±2
				// on side a. Straight ahead is normally put first, or after that turn on a 1-in-5
				// roll. Next comes a slight turn on the other side, then the two ±3 turns with
				// side a first, and finally +4, which reverses. Example: direction 1, a true, coin
				// flips +2 then -1, giving [1,3,0,4,-2,5], which wraps to [1,3,0,4,6,5].
				tryList.Clear();

				bool a = MiriNor.FrankRandom.Get_CoinFlip();
				if (a)
				{
					if (MiriNor.FrankRandom.Get_CoinFlip()) tryList.Add(direction + 2);
					else tryList.Add(direction + 1);
				}
				else if (MiriNor.FrankRandom.Get_CoinFlip()) tryList.Add(direction - 2);
				else tryList.Add(direction - 1);

				if (UnityEngine.Random.Range(0, 5) == 2) tryList.Add(direction);
				else tryList.Insert(0, direction);


				if (!a)
				{
					if (MiriNor.FrankRandom.Get_CoinFlip()) tryList.Add(direction + 2);
					else tryList.Add(direction + 1);
				}
				else if (MiriNor.FrankRandom.Get_CoinFlip()) tryList.Add(direction - 2);
				else tryList.Add(direction - 1);

				if (a)
				{
					tryList.Add(direction + 3);
					tryList.Add(direction - 3);
				}
				else
				{
					tryList.Add(direction - 3);
					tryList.Add(direction + 3);
				}

				tryList.Add(direction + 4);
			}

			for (int i = 0; i < moveSteps; i++)
			{
				if (!get_NewPosition()) break;
			}

			// stay idle for a bit more
			if (path.Count < minMoveSteps) return false;

			dogModel.Do_SetIsRunning(false);
			dogModel.Do_FollowPath(path.ToArray(), do_WaitBeforeSimulation);
			return true;

		}
		private bool do_RunSimulation()
		{
			const int minRunSteps = 3;
			// The run attempts 3 to 10 steps in one fixed direction.
			int runSteps = UnityEngine.Random.Range(minRunSteps, 11);

			UnityEngine.Vector2Int position = CharacterModel.Get_GridPosition();
			UnityEngine.Vector2Int direction = get_Direction8ToVector(UnityEngine.Random.Range(0, 8));

			System.Collections.Generic.List<PathNode> path = new System.Collections.Generic.List<PathNode>();

			for (int i = 0; i < runSteps; i++)
			{
				// The run stops at the first blocked step, because it never changes direction.
				if (!get_IsStepFree(position, direction)) break;

				position += direction;
				path.Add(new PathNode(true, position.x, position.y, 0));
			}

			// stay idle for a bit more
			if (path.Count < minRunSteps) return false;

			dogModel.Do_SetIsRunning(true);
			dogModel.Do_FollowPath(path.ToArray(), do_WaitBeforeSimulation);
			return true;
		}

		private bool get_IsStepFree(UnityEngine.Vector2Int fromPosition, UnityEngine.Vector2Int direction)
		{
			// The sum of absolute components is 0 for the zero vector, 1 for a straight move and 2
			// for a diagonal.
			int normal = UnityEngine.Mathf.Abs(direction.x) + UnityEngine.Mathf.Abs(direction.y);
			if (normal == 0) return false;
			if (normal == 1) return get_IsPositionFree(fromPosition + direction);

			// A diagonal also needs both cells beside it free, so it cannot cut a corner. From
			// (0,0) with (1,1), the cells checked are (1,0), (0,1) and (1,1).
			UnityEngine.Vector2Int positionOffsetY = new UnityEngine.Vector2Int(fromPosition.x + direction.x, fromPosition.y);
			UnityEngine.Vector2Int positionOffsetX = new UnityEngine.Vector2Int(fromPosition.x, fromPosition.y + direction.y);

			return get_IsPositionFree(positionOffsetY) && get_IsPositionFree(positionOffsetX) && get_IsPositionFree(fromPosition + direction);
		}
		private bool get_IsPositionFree(UnityEngine.Vector2Int position)
		{
			return MiriNor.Singleton<PathFinding>.Instance.Get_PointPermission(position, GridAreaPermission.Walkable);
		}

		private UnityEngine.Vector2Int get_Direction8ToVector(int direction)
		{
			switch (direction)
			{
				case 0: return UnityEngine.Vector2Int.up;
				case 1: return UnityEngine.Vector2Int.up + UnityEngine.Vector2Int.right;
				case 2: return UnityEngine.Vector2Int.right;
				case 3: return UnityEngine.Vector2Int.right + UnityEngine.Vector2Int.down;
				case 4: return UnityEngine.Vector2Int.down;
				case 5: return UnityEngine.Vector2Int.down + UnityEngine.Vector2Int.left;
				case 6: return UnityEngine.Vector2Int.left;
				case 7: return UnityEngine.Vector2Int.left + UnityEngine.Vector2Int.up;
				// Out-of-range indices give the zero vector, which get_IsStepFree rejects.
				default: return UnityEngine.Vector2Int.zero;
			}
		}

		private int get_Direction8Wrapped(int direction)
		{
			// Only one correction of ±8 is made, which covers -8 to 15. The candidates in
			// do_FillTryList range from -4 to 11, so for example -2 becomes 6 and 11 becomes 3.
			if (direction < 0) direction += 8;
			else if (direction >= 8) direction -= 8;

			return direction;
		}
		#endregion
	}
}
