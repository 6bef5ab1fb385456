using UnityEngine;

namespace MiriNor
{
	public class RoundedCorners_Info : ScriptableObject
	{
		private bool hasSorted;
		private Sprite[,,,] sprites;
        [SerializeField] private Sprite[] spriteArray;
        [SerializeField] private int codeStartIndex;

		/// <summary>
		/// Sprite for a combination of rounded corners; each sprite name holds a code of four 0/1 digits
		/// (top left, top right, bottom left, bottom right) starting at codeStartIndex
		/// </summary>
		public Sprite Get_Sprite(bool roundedTopLeft, bool roundedTopRight, bool roundedBottomLeft, bool roundedBottomRight)
		{
			// The lookup is built on the first call. hasSorted is not serialized, so it is rebuilt
			// after a reload.
			if (!hasSorted)
			{
				sprites = new Sprite[2, 2, 2, 2];
				foreach (Sprite sprite in spriteArray)
				{
					// With codeStartIndex 7, "corner_1010" yields indices [1,0,1,0]: top left and
					// bottom left rounded. Combinations with no sprite return null.
					string code = sprite.name.Substring(codeStartIndex, 4);
					sprites[code[0] - '0', code[1] - '0', code[2] - '0', code[3] - '0'] = sprite;
				}
				hasSorted = true;
			}

			return sprites[roundedTopLeft ? 1 : 0, roundedTopRight ? 1 : 0, roundedBottomLeft ? 1 : 0, roundedBottomRight ? 1 : 0];
		}
	}
}
