/*
 * Picks the ground plane's shared material from a table keyed by level of detail and season. The
 * level of detail follows the camera distance through the static onDistanceChange event,
 * subscribed while enabled. The season only changes through Do_ForceSeason. Both routes go through
 * do_SetPlane(int, int), which skips work when nothing changed.
 */
using System;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Env_Plane : MonoBehaviour
    {
        /// <summary>
        /// One table row. The first row whose lod and season both match is the one used.
        /// </summary>
        [Serializable]
        private class PlaneMaterials
        {
            public int lod;
            public int season;
            public Material material;
        }

        [SerializeField]
        private Renderer planeRenderer;
        [SerializeField]
        private PlaneMaterials[] placeMaterials;

        private int currentLOD;
        private int currentSeason;

        private void OnEnable()
        {
            CameraControlsT<CameraControls>.onDistanceChange.AddListener(do_SetPlane);
        }
        private void OnDisable()
        {
            CameraControlsT<CameraControls>.onDistanceChange.RemoveListener(do_SetPlane);
        }

        public void Do_ForceSeason(int season)
        {
            // The season is first set to a value different from the requested one, so the
            // no-change check in do_SetPlane cannot skip the material update.
            currentSeason = season + 1;
            do_SetPlane(currentLOD, season);
        }
        /// <summary>
        /// The distance is made positive first, so a signed distance works. For example, -75
        /// becomes 75, which gives level 1. Below 60 gives 0, and 100 or more gives 2.
        /// </summary>
        private int get_LOD(float cameraDistance)
        {
            cameraDistance = Mathf.Abs(cameraDistance);

            if (cameraDistance < 60)
            {
                return 0;
            }
            else if (cameraDistance < 100)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// When no row matches, both keys are logged and null is returned, and the renderer is then
        /// given that null material.
        /// </summary>
        private Material get_Material()
        {
            foreach (var planeMaterials in placeMaterials)
            {
                if (planeMaterials.lod == currentLOD && planeMaterials.season == currentSeason)
                    return planeMaterials.material;
            }

            Debug.LogError($"{currentLOD}, {currentSeason}");
            return null;
        }
        private void do_SetPlane(float cameraDistance)
        {
            do_SetPlane(get_LOD(cameraDistance), currentSeason);
        }
        private void do_SetPlane(int newLOD, int newSeason)
        {
            // Reassigning the shared material only happens when the level of detail or the season
            // actually differs from the current one.
            if (newLOD == currentLOD && newSeason == currentSeason) return;

            currentLOD = newLOD;
            currentSeason = newSeason;
            do_SetPlaneMaterial();
        }
        private void do_SetPlaneMaterial()
        {
            var material = get_Material();

            planeRenderer.sharedMaterial = material;
        }
    }
}
