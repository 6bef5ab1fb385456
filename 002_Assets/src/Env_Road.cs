/*
 * Tints the road's grass to the current season. It reads the season once in Start and again each
 * time EnvironmentManager raises onSeasonSet, and removes that listener on destroy.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Env_Road : MonoBehaviour
    {
        [SerializeField]
        private Renderer grassRenderer;
        [SerializeField]
        private Color[] grassColors;

        private void Start()
        {
            EnvironmentManager.onSeasonSet.AddListener(do_SetSeason);

            do_SetSeason(Singleton<EnvironmentManager>.Instance.season);
        }
        private void OnDestroy()
        {
            EnvironmentManager.onSeasonSet.RemoveListener(do_SetSeason);
        }

        private void do_SetSeason(int season)
        {
            // Clamping keeps the index inside the first four colors, so grassColors needs at least
            // four entries.
            season = Mathf.Clamp(season, 0, 3);

            grassRenderer.material.color = grassColors[season];
        }
    }
}
