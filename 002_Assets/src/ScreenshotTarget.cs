/*
 * Registers itself with ScreenshotOption while enabled and unregisters when disabled. On request
 * it builds an option from its weight, building, position, zoom and a random rotation from 0 to 3.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class ScreenshotTarget : MonoBehaviour, IScreenshotable
    {
	    [SerializeField] protected int optionWeight;
	    [SerializeField] protected GridBuilding building;
	    [SerializeField] protected bool[] allowedRotations = new bool[4];
	    [SerializeField] protected float zoomPercentage = 0.6f;
	    private void OnEnable() => ScreenshotOption.Do_AddScreenshotable(this);

		private void OnDisable() => ScreenshotOption.Do_RemoveScreenshotable(this);

		public ScreenshotOption Get_ScreenshotOption()
		{
			return new ScreenshotOption(optionWeight, building, transform.position, UnityEngine.Random.Range(0, 4), zoomPercentage);
		}
	    
    }
}
