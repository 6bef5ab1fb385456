/*
 * A pill widget that holds a label string. Setting LabelText stores the string and copies it into
 * the text component when one is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class Pill : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private Image icon;
		
		[SerializeField] private TextMeshProUGUI text;

		[SerializeField] private Color backgroundColor;
		[SerializeField] private Sprite iconSprite;
		[SerializeField] private string labelText;
		
		
		public string LabelText
		{
			get
			{
				return labelText;
			}
			set
			{
				labelText = value;
				if(text != null)
				{
					text.text = labelText;
				}
			}
		}
	}
}
