/*
 * Places a spawning character and walks it to the end of a spawn path. The path comes from one of
 * three sources. Preset targets give a simple path from the current cell to the first target, with
 * no snapping. When a character slot is wanted, the spawner returns a slot path. Otherwise the
 * spawner's entrance path is used. Only the last cell of that path becomes the target, and the
 * inherited full path finding does the actual walk.
 */
using MiriNor;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace SELTAVEL {
    public class Behaviour_Spawn: Behaviour_FindPath {
        private bool occupyCharacterSlot;

        public Behaviour_Spawn(bool occupyCharacterSlot) : base(targetPositions: null) {
            // Targets start null so start falls through to the spawner branches unless something
            // sets targets before start.
            this.targetPositions = null;
            this.occupyCharacterSlot = occupyCharacterSlot;
        }

        protected override void do_StartBehaviour() {
            IEnumerable<UnityEngine.Vector2Int> path;

            if (this.targetPositions != null && this.targetPositions.Length > 0) {
                // Only the first preset target is used; any others are ignored.
                path = Singleton<PathFinding>.Instance.Do_FindSimplePath(character.CharacterModel.Get_GridPosition(), this.targetPositions.First(), false);
            }
            else if (occupyCharacterSlot) {
                Singleton<CharacterSpawner>.Instance.Do_RequestCharacterSlot(character, out path);
                // The character is teleported to the path's first cell, so the path must be
                // non-empty; LINQ First throws on an empty sequence.
                character.CharacterModel.Do_SnapToGridPosition(path.First());
            }
            else {
                Singleton<CharacterSpawner>.Instance.Get_EntrancePath(out path);
                character.CharacterModel.Do_SnapToGridPosition(path.First());
            }

            // Intermediate cells are discarded and the route to the final cell is recomputed by
            // the base class.
            this.targetPositions = new UnityEngine.Vector2Int[] { path.Last() };
            base.do_StartBehaviour();
        }
    }
}
