/*
 * An empty MonoBehaviour; attaching it to an object adds no behaviour.
 */
using UnityEngine;

namespace MiriNor.Editor
{
	public class ScreenshotClient : MonoBehaviour
	{
	}
}
