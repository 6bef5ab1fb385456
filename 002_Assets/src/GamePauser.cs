/*
 * Defines an empty MonoBehaviour component with no members.
 */
using TMPro;
using UnityEngine;
using MiriNor;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class GamePauser : MonoBehaviour
	{
		
	}
}
