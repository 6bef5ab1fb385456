/*
 * A human model that uses a fixed move time of 2.8 per tile.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class CharacterModel_Human_Old : CharacterModel_Human
	{
        protected override float get_MoveTimePerTile ()
        {
            return 2.8f;
        }
    }
}
