/*
 * Marker shown where a horse would be placed. On enable it scale-spawns, then pulses between 0.9
 * and full scale with RhythmManager.BounceCount while scrolling its texture by FourCount.
 * Do_SetCanPlace tints it with the allowed or blocked colour.
 */
using System.Collections;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
	public class HorsePlacerIndicator : MonoBehaviour
	{
		[SerializeField] private Transform spawnAnchor;
		[SerializeField] private Transform indicatorTransform;
		[SerializeField] private Renderer indicatorRenderer;
		[SerializeField] private Color canPlaceColor;
		[SerializeField] private Color cannotPlaceColor;

		private void OnEnable()
		{
			StartCoroutine(Coroutines.ScaleSpawn(spawnAnchor));

			StartCoroutine(routine_Animation());
		}

		public void Do_SetCanPlace(bool canPlace)
		{
			// Accessing Renderer.material gives this renderer its own material instance, so the
			// tint does not change the shared material.
			indicatorRenderer.material.color = canPlace ? canPlaceColor : cannotPlaceColor;
		}

		private IEnumerator routine_Animation()
		{
			Vector3 minScale = new Vector3(0.9f, 0.9f, 0.9f);
			Vector3 maxScale = new Vector3(1f, 1f, 1f);
			while (true)
			{
				indicatorTransform.localScale = Vector3.Lerp(minScale, maxScale, RhythmManager.BounceCount);
				indicatorRenderer.material.mainTextureOffset = new Vector2(0, RhythmManager.FourCount * 0.5f);
				yield return null;
			}
		}
	}
}
