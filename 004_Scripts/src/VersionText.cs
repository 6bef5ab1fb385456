/*
 * Writes the application version into a TextMeshProUGUI on the same object, falling back to a
 * legacy Text; if neither exists, nothing changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
	public class VersionText : MonoBehaviour
	{
		private void Awake()
		{
			TextMeshProUGUI theText = GetComponent<TextMeshProUGUI>();
			if (theText)
			{
				theText.text = Application.version;
			}
			else
			{
				Text text = GetComponent<Text>();
				if (text)
				{
					text.text = Application.version;
				}
			}
		}
	}
}
