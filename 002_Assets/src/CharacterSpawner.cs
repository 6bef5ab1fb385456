/*
 * Queues character spawns by game time and hands out standing slots and walking paths. Callers add
 * entries through Do_SpawnCharacter, and a coroutine started in Awake checks every frame. While
 * game time runs, it spawns the earliest entry whose time has come, then waits a random 0.5 to 3
 * seconds before the next. A slot grid sized from the slot area is rebuilt at each start of day;
 * requesting a slot claims a random free cell, and returning it frees the cell. Paths are vertical
 * columns of grid points from the spawn area's row to a target, reversed for exits.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// A queued spawn: the prefab to instantiate, the instance that receives it, and the callback
    /// to run once it exists.
    /// </summary>
    public class CharacterSpawnEntry: IComparable<CharacterSpawnEntry>, IHeapItem<CharacterSpawnEntry>
    {
        private GameTime spawnTime;
        private CharacterInstance characterInstance;
        private CharacterModel characterModelPrefab;
        private Action<CharacterInstance> onSpawned;

        /// <summary>
        /// This entry's position inside the heap, kept up to date by the heap.
        /// </summary>
        public int heapIndex { get; set; }
        public GameTime SpawnTime { get { return spawnTime; } }

        public CharacterSpawnEntry (GameTime spawnTime, CharacterInstance characterInstance, CharacterModel characterModelPrefab, Action<CharacterInstance> onSpawned)
        {
            this.spawnTime = spawnTime;
            this.characterInstance = characterInstance;
            this.characterModelPrefab = characterModelPrefab;
            this.onSpawned = onSpawned;
        }

        /// <summary>
        /// Returns a positive value when this entry's spawn time has fewer total minute steps than
        /// the other's. Example: this entry at 600 and the other at 720 gives 120, ranking the
        /// earlier spawn higher.
        /// </summary>
        public int CompareTo (CharacterSpawnEntry other)
        {
            return other.spawnTime.Get_TotalMinuteSteps() - spawnTime.Get_TotalMinuteSteps();
        }

        public void Do_Spawn ()
        {
            // The new model is reset before it is attached to the instance, and then the callback
            // receives the instance.
            CharacterModel character = GameObject.Instantiate(characterModelPrefab);
            character.Do_ResetCharacter();
            characterInstance.Do_SetModel(character);

            onSpawned?.Invoke(characterInstance);
        }
    }

    public class CharacterSpawner : Singleton<CharacterSpawner>, IStartOfDay
    {
        [SerializeField] private GridAreaTransform spawnArea;
        [SerializeField] private GridAreaTransform entranceArea;
        [SerializeField] private GridAreaTransform slotArea;

        /// <summary>
        /// Null until the first start of day. A null cell is a free slot.
        /// </summary>
        private CharacterInstance[,] characterSlots;

        /// <summary>
        /// 50 is the heap's initial capacity argument.
        /// </summary>
        private Heap<CharacterSpawnEntry> spawnHeap = new Heap<CharacterSpawnEntry>(50);

        protected override void Awake ()
        {
            base.Awake();
            StartCoroutine(routine_SpawnQueue());
        }

        private void OnDrawGizmosSelected ()
        {
            if (this.spawnArea == null || this.entranceArea == null || this.slotArea == null) return;

            Gizmos.color = Color.cyan;
            this.spawnArea.Get_GridArea().Do_DrawGizmo();
            this.entranceArea.Do_DrawGizmos();
            this.slotArea.Do_DrawGizmos();
        }

        public void Do_SpawnCharacter (GameTime spawnTime, CharacterInstance instance, CharacterModel modelPrefab, Action<CharacterInstance> onSpawned)
        {
            CharacterSpawnEntry spawnEntry = new CharacterSpawnEntry(spawnTime, instance, modelPrefab, onSpawned);
            this.spawnHeap.Do_Add(spawnEntry);
        }

        public IEnumerable<Vector2Int> Get_EntrancePoints ()
        {
            return entranceArea.Get_GridArea().Get_GridPoints();
        }
        /// <summary>
        /// Picks a random entrance point and builds the path from the spawn row to it.
        /// </summary>
        public bool Get_EntrancePath(out IEnumerable<Vector2Int> path)
        {
            var entrancePoints = this.Get_EntrancePoints();
            Vector2Int entrancePoint = FrankRandom.Get_RandomEntry(entrancePoints.ToArray());
            path = this.get_Path(entrancePoint);
            return path != null;
        }
        public bool Get_ExitPath (Vector2Int entrancePoint, out IEnumerable<Vector2Int> path)
        {
            path = this.get_Path(entrancePoint);
            if (path == null) return false;

            // Walks the same column in the opposite order, ending at the spawn row.
            path = path.Reverse();
            return true;
        }

        public bool Do_RequestCharacterSlot (CharacterInstance character, out IEnumerable<Vector2Int> path)
        {
            if (!Do_RequestCharacterSlot_PositionOnly(character, out Vector2Int position))
            {
                path = null;
                return false;
            }

            path = get_Path(position);
            return true;
        }
        public bool Do_RequestCharacterSlot_PositionOnly (CharacterInstance character, out Vector2Int gridPosition)
        {
            // Before the first start of day there is no grid, so no slot can be given.
            if (characterSlots == null)
            {
                gridPosition = default;
                return false;
            }

            if (!get_CharacterSlot(character, out gridPosition))
            {
                gridPosition = default;
                return false;
            }

            return true;
        }
        public bool Do_ReturnCharacterSlot (CharacterInstance character)
        {
            // Scans the grid and clears only the first cell holding this character. Returns false
            // if no cell holds it.
            if (character == null) return false;
            if (characterSlots == null) return false;

            Vector2Int dims = new Vector2Int(characterSlots.GetLength(0), characterSlots.GetLength(1));

            for (int x = 0; x < dims.x; x++)
            {
                for (int y = 0; y < dims.y; y++)
                {
                    if (characterSlots[x, y] == character)
                    {
                        characterSlots[x, y] = null;
                        return true;
                    }
                }
            }

            return false;
        }

        public void On_StartOfDay (int day)
        {
            this.do_InitializeSlots();
        }

        private IEnumerable<Vector2Int> get_Path (Vector2Int endPoint)
        {
            var spawnAreaGrid = this.spawnArea.Get_GridArea();

            HashSet<Vector2Int> points = new HashSet<Vector2Int>();
            // Only the endpoint's column is used. If endPoint.y is below the spawn area's row, the
            // loop doesn't run and the path is empty.
            for (int y = spawnAreaGrid.position.y; y <= endPoint.y; y++)
            {
                points.Add(new Vector2Int(endPoint.x, y));
            }

            return points;
        }

        private bool get_CharacterSlot (CharacterInstance character, out Vector2Int gridPosition)
        {
            var areaGrid = this.slotArea.Get_GridArea();
            Vector2Int dims = areaGrid.size;

            HashSet<Vector2Int> freeSlots = new HashSet<Vector2Int>();
            for (int x = 0; x < dims.x; x++)
            {
                for (int y = 0; y < dims.y; y++)
                {
                    if (characterSlots[x, y] == null)
                    {
                        freeSlots.Add(new Vector2Int(x, y));
                    }
                }
            }

            if (freeSlots.Count == 0)
            {
                gridPosition = default;
                return false;
            }

            // Makes a uniform pick among the free cells, and the chosen cell is claimed before
            // returning.
            int index = UnityEngine.Random.Range(0, freeSlots.Count);
            gridPosition = freeSlots.ElementAt(index);
            characterSlots[gridPosition.x, gridPosition.y] = character;
            // Converts the cell index into a grid position. Example: cell (2,1) in an area at
            // (10,5) gives (12,6).
            gridPosition = gridPosition + areaGrid.position;

            return true;
        }

        private void do_InitializeSlots ()
        {
            var dims = this.slotArea.Get_GridArea().size;
            // A fresh array empties every slot, so characters that held slots the day before lose
            // them.
            this.characterSlots = new CharacterInstance[dims.x, dims.y];
        }

        private IEnumerator routine_SpawnQueue ()
        {
            float waitTime = 0f;

            while(true)
            {
                yield return null;

                // Pause or stop time multiplier
                if (Singleton<TimeManager>.Instance.IsTimePaused) continue;
                // Both spawning and the delay countdown stop while time is paused or the
                // multiplier is zero.
                if (Singleton<TimeManager>.Instance.TimeMultiplier == 0) continue;

                if (waitTime > 0f)
                {
                    // Delay queue
                    waitTime -= Time.deltaTime;
                    continue;
                }

                if (this.spawnHeap.Get_Count() == 0) continue;

                // Only the top entry is checked, so no later entry can spawn before it.
                if (this.spawnHeap.Do_PeekFirst().SpawnTime.Get_IsAfter(Singleton<TimeManager>.Instance.CurrentTime))
                {
                    continue;
                }

                // Spawn character
                this.spawnHeap.Do_RemoveFirst().Do_Spawn();
                waitTime = UnityEngine.Random.Range(0.5f, 3f);
            }
        }
    }
}
