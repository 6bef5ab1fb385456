/*
 * Fills one news entry from a NewsNode: title, date and body text, an optional coloured status
 * pill, and the objects for the entry's type, then rebuilds the layout once every size is set.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class NewsListing : MonoBehaviour
	{
		private const          float bodyPadding = 50f;
		
		[SerializeField] private SimpleLayout       layout;
		[SerializeField] private TextMeshProUGUI    titleText;
		[SerializeField] private TextMeshProUGUI    dateText;
		[SerializeField] private TextMeshProUGUI    bodyText;
		[SerializeField] private RectTransform      bodyRectT;
		[SerializeField] private GameObject         statusObject;
		[SerializeField] private RectTransform      statusRectT;
		[SerializeField] private Image              statusImage;
		[SerializeField] private TextMeshProUGUI    statusText;
		[SerializeField] private Color[]            statusColors;
		[SerializeField] private GameObject[]       typeObjectsGameUpdate;
		[SerializeField] private GameObject[]       typeObjectsBugWarning;
		[SerializeField] private GameObject[]       typeObjectsGeneral;
		
		

		public void Do_SetListing(NewsNode news)
		{
			titleText.text = news.Title;
			dateText.text  = news.Date.ToString("d");
			bodyText.text  = news.Text;

			// Sets the body rect to the text's preferred height plus 50 and keeps its width, so a
			// 300-high text gives a 350-high rect.
			bodyRectT.sizeDelta = new Vector2(bodyRectT.sizeDelta.x, bodyText.preferredHeight + bodyPadding);

			
			// The pill shows only when StatusText is non-empty and is not the literal "undefined".
			var validStatus = !string.IsNullOrEmpty(news.StatusText) && news.StatusText != "undefined";
			statusObject.SetActive(validStatus);

			if(validStatus)
			{
				statusText.text = news.StatusText;
				// StatusColor indexes statusColors, so it must be inside the array. The text gets
				// the full colour and the pill background gets the same colour at 0.2 alpha.
				var color = statusColors[news.StatusColor];
				statusText.color     = color;
				color.a              = 0.2f;
				statusImage.color    = color;
				statusRectT.sizeDelta = new Vector2(statusText.preferredWidth + 32, statusRectT.sizeDelta.y);
			}

			// Each group is active only for its own type, so a type outside these three hides
			// every group.
			var type = (NewsNode.NewsType)news.Type;
			foreach (var obj in typeObjectsGameUpdate)
				obj.SetActive(type == NewsNode.NewsType.GameUpdate);
			foreach (var obj in typeObjectsBugWarning)
				obj.SetActive(type == NewsNode.NewsType.BugWarning);
			foreach (var obj in typeObjectsGeneral)
				obj.SetActive(type == NewsNode.NewsType.General);
			
			
			layout.BuildLayout();
		}
		
	}
}
