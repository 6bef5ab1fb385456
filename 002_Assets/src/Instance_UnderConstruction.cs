/*
 * A building shown while construction is in progress. After its data is read, it lays out one
 * construction area per grid area transform of the target building's prefab. It then hands their
 * grid areas and the prefab size to its movement component. Pressing it shows a popup telling how
 * long the build has left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiriNor;
using NaughtyAttributes;
using TMPro;

namespace SELTAVEL
{
	public class Instance_UnderConstruction : Instance_Building
	{
		public const string underConstructionKey = "underconstruction";

        [Header("Instance_UnderConstruction")]
        [SerializeField] private UnderConstructionArea areaPrefab;
        [SerializeField] private Transform areaParent;

        private void do_FixSize()
        {
            int rotation = Movement.Get_Rotation();
            // Rotation is zeroed so the areas are laid out and registered in the unrotated frame,
            // then restored at the end.
            Movement.Do_SetRotation(0);


            // Fix area size
            var gridAreaTransforms = BuildingManager.Instance.Get_PrefabGridAreaTransforms(buildTypeID.value, out Vector2Int size);

            List<UnderConstructionArea> areas = new List<UnderConstructionArea>();
            // Recycler matches the area list to the prefab's grid area count.
            Recycler.MatchCount(gridAreaTransforms.Count(), ref areas, areaPrefab, areaParent);

            List<GridAreaTransform> gridAreas = new List<GridAreaTransform>();
            for (int i = 0; i < gridAreaTransforms.Count(); i++)
            {
                areas[i].Do_SetAreaTransform(gridAreaTransforms.ElementAt(i), input);
                gridAreas.Add(areas[i].Get_GridAreaTransform());
            }

            // Special case, we set the size from here, since only the interior gridarea has the right size
            Movement.Do_SetGridAreaTransforms(gridAreas, size);


            Movement.Do_SetRotation(rotation);
        }
        

        #region Public interface

        protected override void on_ReadFinished()
        {
            base.on_ReadFinished();
            do_FixSize();
        }

        protected override void on_ObjectPressed()
        {
            // Zero time left means done tomorrow; otherwise the days shown are one more than the
            // stored value, e.g. 2 left shows 3.
            LocString locString = buildTimeLeft.value == 0 ?
                new LocString("Localization_Buildings", "[CONSTRUCTION_DURATION_TOMORROW]") :
                new LocString("Localization_Buildings", "[CONSTRUCTION_DURATION_LONGER]", (buildTimeLeft.value + 1).ToString());

            Window_Popup.Show(locString, false);
        }
        #endregion
	}
}
