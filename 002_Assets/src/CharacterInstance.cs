/*
 * Drives a scene character built from a model (visual, movement and press handling), an identity
 * and a savable ID through spawning, interaction and despawning. Spawning asks the character
 * spawner for a slot or entrance path, snaps the model to the path's first point and walks the
 * rest. Despawning frees the slot, walks to an entrance when needed, follows the exit path and
 * then self-destructs. Presses open a context menu, or play a priority dialogue after the
 * character turns to face the camera. Most methods dereference the model, so Do_SetModel has to
 * run before them.
 */
using MiriNor;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;

namespace SELTAVEL
{
    public abstract class CharacterInstance : IIdentifiable, IDestructable
    {
        #region Variables

        private CharacterModel characterModel;
        private CharacterIdentity characterIdentity;
        protected bool isLeaving = false;
        private SavableID characterID = new SavableID("id");
        /// <summary>
        /// Do_DialogueRoutine declares a local with the same name, so its timer is not the one
        /// cancelled through this field.
        /// </summary>
        protected TimedActionToken timedActionToken;
        /// <summary>
        /// When this is non-null, On_Pressed plays it, with the finished and option callbacks
        /// below, instead of opening the context menu.
        /// </summary>
        protected Dialogue priorityDialogue;
        protected Action priorityDialogueFinished;
        protected Action<DialogueOption> priorityDialogueOptionSelected;
        protected ExclemationState priorityLevel;

        #endregion

        #region IIdentifiable

        public ID Get_ID()
        {
            return characterID.IdValue;
        }

        #endregion

        #region Mutators

        public CharacterModel CharacterModel { get { return characterModel; } }
        public CharacterIdentity CharacterIdentity { get { return characterIdentity; } }
        public bool IsLeaving { get { return isLeaving; } }

        public virtual void Do_SetID(ID id)
        {
            characterID.IdValue = id;
        }

        public virtual void Do_SetIdentity(CharacterIdentity characterIdentity)
        {
            this.characterIdentity = characterIdentity;
        }

        public virtual void Do_SetModel(CharacterModel characterModel)
        {
            this.characterModel = characterModel;
            // Makes On_Pressed the model's press handler; Do_DialogueRoutine later replaces it
            // with its own handler.
            this.CharacterModel.Do_SetOnPressed(On_Pressed);
        }

        public virtual bool Get_CanOpenUnlocksWindow()
        {
            return false;
        }

        public virtual bool Get_HasInfoWindow()
        {
            return false;
        }

        public virtual void Do_OpenInfoWindow()
        {

        }

        public void Do_OpenUpgradeWindow()
        {
            // Runs after the speech ends and checks tutorial state again, so the unlocks window
            // opens only once the tutorial is finished.
            void on_Completed()
            {
                if (!Singleton<QuestManager>.Instance.Get_IsTutorialFinished())
                    return;

                Singleton<WindowManager>.Instance.Do_AddWindow<Window_Unlocks>();
                Singleton<UnlockManager>.Instance.Do_MarkTalentPointReminder();
            }

            string dialogueKey = Singleton<QuestManager>.Instance.Get_IsTutorialFinished() ? "[QUEST_CASUALDIALOGUE_UNLOCKS_OPEN]" : "[QUEST_CASUALDIALOGUE_UNLOCKS_LOCKED]";
            Dialogue dialogue = new Dialogue(new LocString("Localization_Quests", dialogueKey));

            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, on_Completed);
        }

        public virtual void Do_SelfDestruct()
        {
            // The pending timed action in the field is cancelled first, then the model is
            // destroyed and both references are dropped.
            TimedActionToken.Do_Cancel(ref timedActionToken);
            characterModel?.Do_SelfDestruct();
            characterModel = null;
            characterIdentity = null;
        }

        #endregion

        #region Routines

        public abstract void Do_OpenCasualDialogue();
        public abstract void Do_StartBehaviour();

        #endregion

        public virtual void On_Pressed()
        {
            // Presses on a non-interactable model are ignored whether or not a priority dialogue
            // is set.
            if (!CharacterModel.IsInteractable)
                return;

            if (priorityDialogue == null)
            {
                Singleton<CharacterContextMenu>.Instance.Do_ShowContextMenu(this);
                return;
            }

            // The model is reset before turning, and the dialogue only starts once the turn has
            // completed.
            characterModel.Do_ResetCharacter();

            do_TurnToCamera(() =>
            {
                Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, priorityDialogue, priorityDialogueFinished, true, priorityDialogueOptionSelected);
            });
        }

        public void Do_DialogueRoutine(Dialogue dialogue, ExclemationState importance, Action completeCallback, Action<DialogueOption> optionCallback = null, Action timeOutCallback = null, GameTime returnTime = null, bool autoLeaveAfterDialogue = true)
        {
            // A null, zero or negative return time falls back to GameTime(19, 0).
            if (returnTime == null || returnTime.Get_IsZeroOrNegative())
                returnTime = new GameTime(19, 0);

            // Stays false while the character walks in, so presses before arrival do nothing;
            // on_Complete sets it to true.
            bool canInteract = false;
            TimedActionToken timedActionToken = null;

            void on_Complete()
            {
                CharacterModel.Do_SetExclemationState(importance);
                // After arrival a timer is scheduled; if it fires before a press, timeOutCallback
                // runs and the character leaves.
                timedActionToken = Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(returnTime, () =>
                {
                    timeOutCallback?.Invoke();
                    leave();
                });
                canInteract = true;
            }

            void on_Pressed()
            {
                if (!canInteract)
                    return;

                // Clearing the flag and cancelling the timer stops repeat presses from restarting
                // the dialogue and keeps the timeout from making the character leave during it.
                canInteract = false;
                TimedActionToken.Do_Cancel(ref timedActionToken);
                // Sequence: focus the camera on the character, turn to the camera, wait 0.5
                // seconds, then play the dialogue.
                Singleton<CameraControls>.Instance.Do_LookAtTransform(CharacterModel.transform, 0.9f);
                do_TurnToCamera(() =>
                {
                    do_Delay(0.5f, () =>
                    {
                        Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(this, dialogue, on_DialogueCompleted, true, responseCallback: optionCallback);

                        void on_DialogueCompleted()
                        {
                            completeCallback?.Invoke();

                            // When autoLeaveAfterDialogue is false the character stays, and
                            // neither the timer nor the press flag is restored.
                            if (autoLeaveAfterDialogue)
                                leave();
                        }
                    });
                });
            }

            void leave()
            {
                canInteract = false;
                CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                Do_Despawn();
            }

            // This replaces the handler set in Do_SetModel, and nothing here puts On_Pressed back.
            CharacterModel.Do_SetOnPressed(on_Pressed);
            Do_Spawn(true, on_Complete);
        }

        protected IEnumerable<Vector2Int> get_ExitPath()
        {
            Vector2Int from = characterModel.Get_GridPosition();

            Singleton<CharacterSpawner>.Instance.Get_ExitPath(from, out var path);
            // The first point is dropped, matching Do_Spawn's trimming of its path after snapping.
            path = do_RemoveFirstPoint(path);

            return path;
        }

        public void Do_Spawn(bool occupyCharacterSlot, Action onComplete)
        {
            isLeaving = false;

            IEnumerable<Vector2Int> spawnPath;

            if (occupyCharacterSlot)
                Singleton<CharacterSpawner>.Instance.Do_RequestCharacterSlot(this, out spawnPath);
            else
                Singleton<CharacterSpawner>.Instance.Get_EntrancePath(out spawnPath);

            // For a path [A, B, C] the model snaps to A and then follows [B, C], so it never walks
            // to the cell it already stands on.
            characterModel.Do_SnapToPath(spawnPath);

            spawnPath = do_RemoveFirstPoint(spawnPath);

            characterModel.Do_FollowPath(spawnPath, onComplete);
        }

        public void Do_Despawn()
        {
            CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
            CharacterModel.Do_SetInteractable(false);
            Do_Despawn(null, null);
        }

        public virtual void Do_Despawn(Action onExitReached, Action onDespawning)
        {
            // The slot is returned whether or not Do_Spawn occupied one.
            isLeaving = true;

            Singleton<CharacterSpawner>.Instance.Do_ReturnCharacterSlot(this);

            Vector2Int gridPosition = characterModel.Get_GridPosition();

            // Appending Do_SelfDestruct means the character is destroyed once the exit path
            // finishes.
            onDespawning = FrankUtility.Get_CombineActions(onDespawning, Do_SelfDestruct);

            // From a point off the grid or already on an entrance, the model skips pathfinding and
            // starts the exit walk at once.
            if (!Singleton<GridManager>.Instance.Get_IsPointWithinGrid(gridPosition))
            {
                onDespawningStarted();
                return;
            }

            IEnumerable<Vector2Int> entrancePoints = Singleton<CharacterSpawner>.Instance.Get_EntrancePoints();

            if (entrancePoints.Contains(gridPosition))
            {
                onDespawningStarted();
                return;
            }

            // The path can end at any entrance point; if no path is found, Do_SelfDestruct runs as
            // the error callback and no exit walk happens.
            characterModel.Do_FindAndFollowPath(onDespawningStarted, Do_SelfDestruct, entrancePoints.ToArray());

            void onDespawningStarted()
            {
                CharacterModel.Do_SetInteractable(false);
                onExitReached?.Invoke();

                IEnumerable<Vector2Int> exitPath = get_ExitPath();
                characterModel.Do_FollowPath(exitPath, onDespawning);
            }
        }

        protected void do_WalkToBuilding(Action<Instance_Building> onComplete, Action onError = null, params Instance_Building[] buildings)
        {
            // An empty building list reports an error straight away, without pathfinding.
            if (FrankUtility.Get_IsEmptyCollection(buildings))
            {
                onError?.Invoke();
                return;
            }

            Dictionary<Vector2Int, Instance_Building> buildingEntrances = new Dictionary<Vector2Int, Instance_Building>();
            List<Vector2Int> targetPoints = new List<Vector2Int>();

            foreach (var building in buildings)
            {
                building.Get_EntranceGridPoints(out var entrances);
                targetPoints.AddRange(entrances);

                // Each entrance point maps to exactly one building, so two buildings sharing an
                // entrance point would make Add throw.
                foreach (var entrance in entrances)
                    buildingEntrances.Add(entrance, building);
            }

            // Buildings that exist but have no entrances at all also report an error.
            if (buildingEntrances.Count == 0)
            {
                onError?.Invoke();
                return;
            }

            characterModel.Do_FindAndFollowPath(() =>
            {
                Vector2Int position = characterModel.Get_GridPosition();

                // onComplete gets the building only if the final cell is one of the entrances;
                // otherwise neither callback runs.
                if (buildingEntrances.TryGetValue(position, out var building))
                    onComplete?.Invoke(building);
            }, onError, targetPoints.ToArray());
        }

        protected void do_WalkToPosition(Vector2Int toGridPosition, Action onComplete, Action onError = null)
        {
            characterModel.Do_FindAndFollowPath(onComplete, onError, toGridPosition);
        }

        protected void do_TurnToCamera(Action onComplete)
        {
            var position = characterModel.transform.position;
            var cameraTransform = MainCamera.Cam.transform;
            var cameraForward = cameraTransform.forward;
            // The turn target is the character's position moved one unit against the camera's
            // forward direction, which makes it face the camera.
            characterModel.Do_Turn(position - cameraForward, onComplete);
        }

        protected void do_TurnToCamera(float delay, Action onComplete)
        {
            // The character turns first, then waits the delay, and only then calls onComplete.
            do_TurnToCamera(() => do_Delay(delay, onComplete));
        }

        protected static IEnumerable<Vector2Int> do_RemoveFirstPoint(IEnumerable<Vector2Int> path)
        {
            // An empty path is returned as it is; any other path is copied into a new list without
            // its first element.
            if (FrankUtility.Get_IsEmptyCollection(path))
                return path;

            var pathList = path.ToList();
            pathList.RemoveAt(0);

            return pathList;
        }

        protected void do_Delay(float time, Action action)
        {
            IEnumerator coroutine = Singleton<TimeManager>.Instance.Routine_InvokeAction(time, action);
            // The coroutine runs on the model's MonoBehaviour, so under Unity's rules it stops if
            // that object is destroyed or deactivated.
            characterModel.StartCoroutine(coroutine);
        }
    }
}
