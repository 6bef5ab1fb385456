/*
 * Drives one grid-based character in the scene. It asks the PathFinding singleton for routes from
 * its current grid cell, then plays them as coroutines that turn toward each tile and slide to it.
 * Coroutines live in three slots, one per RoutineType, so starting a routine of a type stops the
 * one already in that slot, while movement and turning can run side by side. The async wrappers
 * start the same coroutines and poll each frame until a completion callback fires or the slot is
 * cleared or replaced. Protected virtual hooks let subclasses change timings and react when turns
 * and moves start and end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
	public class CharacterModel : TrackInstances<CharacterModel>, ITouchable, IAddressable, IDestructable
	{
		public enum RoutineType
		{
			Behaviour,
			Movement,
			Turning,
		}

		/// <summary>
		/// Base seconds per tile step. At 1/300 seconds per degree below, a 180° turn takes 0.6
		/// seconds.
		/// </summary>
		private const float moveTimePerTile = 0.5f;
		private const float turnTimePerAngle = 1f / 300;

		[Header("Character model")]
		[SerializeField] private string prefabKey = default;
		[SerializeField] private Texture2D characterPortrait = default;
		[Space]
		[SerializeField] private GameObject modelAnchor = default;
		[SerializeField] private ColliderObject colliderObject = default;
		[SerializeField] private TouchableEvents touchableEvents = default;
		[SerializeField] protected ExclemationIcon exclemationIcon = default;
		
		/// <summary>
		/// One slot per RoutineType, indexed by the enum's integer value (Behaviour 0, Movement 1,
		/// Turning 2), so the length must match the enum's member count.
		/// </summary>
		private Coroutine[] routines = new Coroutine[3];
		private System.Action onPressed;
		
		public bool IsVisible => modelAnchor.activeSelf;
		public bool IsInteractable => colliderObject.gameObject.activeSelf;
		
		public string Get_PrefabKey() => prefabKey;
		public Texture2D CharacterPortrait => characterPortrait;
		
		
		/// <summary>
		/// AWAKE

		/// <summary>
		protected virtual void Awake()
		{
			// Reset runs before the touch listener is added, so the character starts with no icon,
			// no routines and on_MoveEnd called as a final stop.
			Do_ResetCharacter();
			touchableEvents.Do_AddListeningForInterface(this);
		}

		public void Do_SetOnPressed(System.Action onPressed)
		{
			this.onPressed = onPressed;
		}
		
		/// <summary>
		/// PUBLIC
		/// <summary>
		public virtual void Do_ResetCharacter()
		{
			exclemationIcon.Do_SetExclemationState(ExclemationState.NONE);
			do_StopAllRoutines();
			
			// Overrides are told the character has stopped, even when a move was cut off mid-tile
			// by the stop above.
			on_MoveEnd(isFinalStop:true);
		}

		public void Do_SetExclemationState(ExclemationState state)
		{
			exclemationIcon.Do_SetExclemationState(state);
		}
		
		public void Do_SetVisible(bool visible)
		{
			modelAnchor.SetActive(visible);
		}

		public void Do_SelfDestruct()
		{
			// Routines are stopped before Destroy so no coroutine steps again before the object is
			// actually removed.
			do_StopAllRoutines();
			Destroy(gameObject);
		}

		public void Do_DisableCollider(ref ActionTokenGroup tokenGroup)
		{
			// Unity's null check also catches a destroyed collider object, and then no token is
			// added.
			if (colliderObject == null) return;
			colliderObject.disableTokenKeeper.Do_AddToken(ref tokenGroup);
		}

		public static void Do_DisableColliders(ref ActionTokenGroup tokenGroup)
		{
			// Creating the group once here means every instance in _instanceList adds its token to
			// the same group.
			tokenGroup ??= new();
			foreach (var character in _instanceList)
			{
				character.Do_DisableCollider(ref tokenGroup);
			}
		}
		
		public Vector2Int Get_GridPosition() =>
			Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(transform.position);

		public void Do_SnapToGridPosition(Vector2Int gridPosition)
		{
			transform.position = Singleton<GridManager>.Instance.Get_GridPositionToWorldPosition(gridPosition, true);
		}

		public void Do_SnapToPath(IEnumerable<Vector2Int> path)
		{
			// Only the first position is used, and an empty path leaves the character where it is.
			if (FrankUtility.Get_IsEmptyCollection(path)) return;
			
			var firstPosition = path.First();
			Do_SnapToGridPosition(firstPosition);
		}
		
		
		public void Do_FindAndFollowPath(System.Action onComplete, System.Action onError, params Vector2Int[] toPositions)
		{
			Do_FindPath(path =>
			{
				Do_FollowPath(path, onComplete);
			}, onError, toPositions);
		}
		
		public async Awaitable<bool> Do_FindAndFollowPathAsync(params Vector2Int[] toPositions)
		{
			var path = await Do_FindPathAsync(toPositions);
			if (FrankUtility.Get_IsEmptyCollection(path)) return false;

			await Do_FollowPathAsync(path);
			return true;
		}

		public void Do_FindPath(System.Action<IEnumerable<PathNode>> onComplete, System.Action onError = null, params Vector2Int[] toPositions)
		{
			Singleton<PathFinding>.Instance.Do_FindPath(path =>
			{
				// Emptiness is judged by Get_IsEmptyCollection. Either callback may be null and is
				// then skipped.
				if (FrankUtility.Get_IsEmptyCollection(path))
				{
					onError?.Invoke();
				}
				else
				{
					onComplete?.Invoke(path);
				}
			}, get_InvertMovementPenalties(), Get_GridPosition(), toPositions);
		}

		public async Awaitable<IEnumerable<PathNode>> Do_FindPathAsync(params Vector2Int[] toPositions)
		{
			var isDone = false;
			IEnumerable<PathNode> path = null;
			Singleton<PathFinding>.Instance.Do_FindPath(foundPath =>
			{
				path = foundPath;
				isDone = true;
			}, get_InvertMovementPenalties(), Get_GridPosition(), toPositions);

			// Polls once per frame until PathFinding calls back. The returned path can still be
			// empty, which Do_FindAndFollowPathAsync turns into false.
			while (!isDone)
			{
				await Awaitable.NextFrameAsync();
			}

			return path;
		}
		
		public void Do_FollowPath(IEnumerable<PathNode> nodes, System.Action onComplete)
		{
			var path = get_PathFromNodes(nodes);
			Do_FollowPath(path, onComplete);
		}

		public void Do_FollowPath(IEnumerable<Vector2Int> path, System.Action onComplete)
		{
			Do_PlayRoutine(RoutineType.Movement, routine_FollowPath(path, onComplete));
		}
		
		public async Awaitable Do_FollowPathAsync(IEnumerable<PathNode> nodes)
		{
			var path = get_PathFromNodes(nodes);
			await Do_FollowPathAsync(path);
		}

		public async Awaitable Do_FollowPathAsync(IEnumerable<Vector2Int> path)
		{
			var isDone = false;
			System.Action onComplete = () => isDone = true;
			Do_PlayRoutine(RoutineType.Movement, routine_FollowPath(path, onComplete));
			// The coroutine handle is captured so the wait below also ends if another movement
			// replaces or stops it, or if this object is destroyed (Unity's overloaded null
			// check), not only on completion.
			var routine = routines[System.Convert.ToInt32(RoutineType.Movement)];

			while (!isDone && this != null && routines[System.Convert.ToInt32(RoutineType.Movement)] == routine)
			{
				await Awaitable.NextFrameAsync();
			}
		}

		public float Do_Turn(Vector3 lookAt, System.Action onComplete = null)
		{
			// LookAt is applied here only to read the target yaw. The turn routine then starts
			// from the old yaw, so it animates from angle to angle2.
			var angle = transform.localEulerAngles.y;
			transform.LookAt(lookAt);
			
			var angle2 = transform.localEulerAngles.y;
			// DeltaAngle gives the shortest signed turn: from 350° to 10° it is +20°, so time is
			// 20 × 1/300 ≈ 0.067 s. A zero turn gives zero time, and the routine then completes
			// inside StartCoroutine, before this method returns.
			var deltaAngle = Mathf.DeltaAngle(angle, angle2);
			var time = Mathf.Abs(deltaAngle) * get_MoveTimePerAngle();
			
			var routine = routine_Turn(angle, angle2, deltaAngle, time, onComplete);
			Do_PlayRoutine(RoutineType.Turning, routine);

			return time;
		}

		public async Awaitable Do_TurnAsync(Vector3 lookAt)
		{
			var isDone = false;
			Do_Turn(lookAt, () => isDone = true);
			var routine = routines[System.Convert.ToInt32(RoutineType.Turning)];
			while (!isDone && this != null && routines[System.Convert.ToInt32(RoutineType.Turning)] == routine)
			{
				await Awaitable.NextFrameAsync();
			}
		}
		
		public async Awaitable Do_LookAtCamera()
		{
			Do_ResetCharacter();
			
			on_MoveStart();
			await Do_TurnAsync(Singleton<CameraControls>.Instance.Get_ActualCameraPosition());
			on_MoveEnd(isFinalStop:true);
		}
		
		/// <summary>
		/// ROUTINES
		/// <summary>
		protected IEnumerable<Vector2Int> get_PathFromNodes(IEnumerable<PathNode> nodes)
		{
			// Copies grid positions in node order into an array, so the result can be enumerated
			// more than once.
			var path = new Vector2Int[nodes.Count()];
			for (var i = 0; i < path.Length; i++)
			{
				path[i] = nodes.ElementAt(i).gridPosition;
			}

			return path;
		}
		
		public void Do_PlayRoutine(RoutineType type, IEnumerator routine)
		{
			// Stopping first keeps at most one coroutine per type. Other slots are untouched, so a
			// Turning routine can run while a Movement routine waits on it.
			do_StopRoutine(type);
			
			var index = System.Convert.ToInt32(type);
			routines[index] = StartCoroutine(routine);
		}
		
		protected void do_StopRoutine(RoutineType type)
		{
			var index = System.Convert.ToInt32(type);
			if (routines[index] == null) return;
			
			StopCoroutine(routines[index]);
			routines[index] = null;
		}

		protected void do_StopAllRoutines()
		{
			do_StopRoutine(RoutineType.Behaviour);
			do_StopRoutine(RoutineType.Movement);
			do_StopRoutine(RoutineType.Turning);
		}
		
		private IEnumerator routine_Turn(float startAngle, float endAngle, float deltaAngle, float time, System.Action onComplete)
		{
			var timer = 0f;
			Coroutines.CalcMethod calcMethod = FrankMath.easeInOutCubic;
			
			on_TurnStart(deltaAngle);
			
			// Starting from default zeroes x and z, so any pitch LookAt added is dropped and only
			// yaw is animated.
			Vector3 eulerAngles = default;
			while (timer < time)
			{
				// The eased 0..1 fraction drives LerpAngle, which also takes the shortest way
				// round.
				eulerAngles.y = Mathf.LerpAngle(startAngle, endAngle, calcMethod(timer / time));
				transform.localEulerAngles = eulerAngles;
				
				// Frame time is multiplied by TimeManager.StaticTimeMultiplier, so game-speed
				// changes affect turn speed. The exact end yaw is set after the loop.
				timer += Time.deltaTime * TimeManager.StaticTimeMultiplier;
				yield return null;
			}

			eulerAngles.y = endAngle;
			transform.localEulerAngles = eulerAngles;
			
			on_TurnEnd();
			onComplete?.Invoke();
		}
		
		protected IEnumerator routine_FollowPath(IEnumerable<Vector2Int> path, System.Action onComplete)
		{
			var start = transform.localPosition;
			var timer = 0f;
			
			var baseMoveTime = get_MoveTimePerTile();
			var hasTurned = false;

			System.Action turnCompletedAction = () => hasTurned = true;

			foreach (var toPosition in path)
			{
				// Tile centre in world space: grid x maps to world x and grid y to world z, each
				// offset by half a tile.
				var end = new Vector3(toPosition.x+0.5f, 0, toPosition.y+0.5f);
				
				hasTurned = false;
				// The turn runs in the Turning slot alongside this movement coroutine. Only when
				// get_PausesWhenTurning is true does the step wait for it to finish.
				var moveTime = Do_Turn(end, turnCompletedAction);
				if (get_PausesWhenTurning())
				{
					while (!hasTurned)
					{
						yield return null;
					}
				}
				// Assigning the world position and reading localPosition back converts the target
				// into local space for the lerp. The jump is overwritten by the first lerp step
				// before this coroutine yields.
				transform.position = end;
				
				end = transform.localPosition;
				
				/// More time if the character has to move diagonally
				moveTime = baseMoveTime;
				// In local units, a diagonal step has a Manhattan distance of 2 against 1 for a
				// straight one. 1.4 approximates √2, so with the default 0.5 s a diagonal step
				// takes 0.7 s.
				if (Mathf.Abs(end.x - start.x) + Mathf.Abs(end.z - start.z) > 1.5f)
				{
					moveTime *= 1.4f;
				}

				on_MoveStart();
				while (timer < moveTime)
				{
					transform.localPosition = Vector3.Lerp(start, end, timer/moveTime);
					
					timer += Time.deltaTime * TimeManager.StaticTimeMultiplier;
					yield return null;
				}
				
				transform.localPosition = end;
				on_MoveEnd(isFinalStop:false);
				
				// Leftover time carries into the next tile: a timer of 0.52 after a 0.5 s step
				// starts the next one at 0.02, keeping the speed steady across tiles.
				timer -= moveTime;
				start = end;
			}
			
			// Reached after the last tile, or at once for an empty path, in which case onComplete
			// runs during StartCoroutine.
			on_MoveEnd(isFinalStop:true);
			onComplete?.Invoke();
		}
		
		/// <summary>
		/// VIRTUALS
		/// <summary>
		protected virtual float get_MoveTimePerTile() => moveTimePerTile;
		
		protected virtual float get_MoveTimePerAngle() => turnTimePerAngle;

		/// <summary>
		/// When true, each path step waits for its turn to finish before moving.
		/// </summary>
		protected virtual bool get_PausesWhenTurning() => false;

		/// <summary>
		/// Passed to PathFinding with every request; its effect is decided there.
		/// </summary>
		protected virtual bool get_InvertMovementPenalties() => false;

		protected virtual void on_TurnStart(float deltaAngle) { }
		protected virtual void on_TurnEnd() { }

		protected virtual void on_MoveStart() { }
		protected virtual void on_MoveEnd(bool isFinalStop) { }
		
		public void Do_SetInteractable(bool isInteractable)
		{
			colliderObject.Do_SetEnabled(isInteractable);
		}

		/// <summary>
		/// ITouchable
		/// <summary>
		public void Input_OnPressed()
		{
			// Does nothing until Do_SetOnPressed has supplied a callback.
			onPressed?.Invoke();
		}
		
		public void Input_OnHolding() { }
		
		public void Input_OnStartTouch(Vector3 worldPosition) { }
		public void Input_OnEndTouch() { }
	}
}
