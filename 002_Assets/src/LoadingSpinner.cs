using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	/// <summary>
	/// This is just for opening and displaying spinner easily when loading
	/// </summary>
	[SelectionBase]
	public class LoadingSpinner : MonoBehaviour
	{
		[SerializeField] private Image image;

		
		private void Update()
		{
			image.rectTransform.Rotate(Vector3.forward * (100 * Time.deltaTime));
			// Fill ping-pongs 0 to 1 and back over two seconds while spinning at 100 degrees per
			// second.
			image.fillAmount = Mathf.PingPong(Time.time, 1);
		}
	}
}
