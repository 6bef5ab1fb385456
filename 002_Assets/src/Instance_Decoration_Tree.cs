/*
 * A tree decoration that shows the current season by shifting its base texture. It updates when
 * the environment manager raises a season event while it is enabled, and once more after loading.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_Decoration_Tree : Instance_Decoration
    {
        [Header("Decoration Tree")]
        [SerializeField] private Renderer treeRenderer;

        /// <summary>
        /// Listens only while enabled, so a disabled tree misses season changes until the next
        /// read.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            EnvironmentManager.onSeasonSet.AddListener(do_SetSeason);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EnvironmentManager.onSeasonSet.RemoveListener(do_SetSeason);
        }

        protected override void on_ReadFinished()
        {
            base.on_ReadFinished();
            do_SetSeason(Singleton<EnvironmentManager>.Instance.season);
        }

        /// <summary>
        /// Keeps a 1,1 tiling and sets the horizontal offset to a quarter per season, so season 2
        /// gives an offset of 0.5.
        /// </summary>
        private void do_SetSeason(int season)
        {
            float st = 0.25f * season;
            treeRenderer.material.SetVector("_BaseMap_ST", new Vector4(1, 1, st, 0));
        }
    }
}
