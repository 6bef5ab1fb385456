using UnityEngine;

namespace MiriNor
{
	public class RoundedCorners_Info : ScriptableObject
	{
		private bool hasSorted;
		private Sprite[,,,] sprites;
        [SerializeField] private Sprite[] spriteArray;
        [SerializeField] private int codeStartIndex;
	}
}
