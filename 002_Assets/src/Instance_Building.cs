/*
 * Base type for placed buildings: it saves and loads an ID, a type, an upgrade in progress and a
 * color, and rebuilds its visuals after loading. It also works out entrance tiles and counts down
 * build time at the end of each day. Do_ReadData fills the savable fields and the movement state,
 * then on_ReadFinished refreshes the grid building, touch mesh, build indicator and color in that
 * order. Color queries go to GridBuilding when there is one and otherwise report black and false.
 * Subclasses override the color, context window and day hooks to add their own behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using MiriNor;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SELTAVEL
{
    public abstract class Instance_Building : GridObject, IStartOfDay, IEndOfDay, IAddressable, IIdentifiable, IDestructable, IReadWriteSaveData
    {
        public string TypeID => typeID.value;
        public int BuildTimeLeft => buildTimeLeft.value;
        public ExclemationIcon ExcIcon => exclemationIcon;
        public Sprite ContextWindowIcon => contextWindowIcon;

        /// <summary>
        /// Default key for the saved record, used by the one-argument Do_WriteData.
        /// </summary>
        public const string dataKey = "building";
        protected SavableID id = new();
        protected SavableString typeID = new("type", string.Empty);
        /// <summary>
        /// A value of -1 means no build or upgrade is running: on_ReadFinished shows
        /// isBuildingIndicator for any other value, and Do_FinishUpgrading sets it back to -1.
        /// </summary>
        protected SavableInt buildTimeLeft = new("buildtime", -1);
        /// <summary>
        /// Type the building becomes when an upgrade finishes; empty when none is pending.
        /// </summary>
        protected SavableString buildTypeID = new("buildtype", string.Empty);
        protected SavableColor buildingColor = new("color", new Color(0, 0, 0, 0));

        public const string buildTimeKey = "buildtime";
        public const string buildTypeKey = "buildtype";

        [Header("Building")]
        [SerializeField] private string prefabKey;
        [SerializeField] protected MiriNor.TouchableMesh touchableMesh;
        [SerializeField] protected GameObject isBuildingIndicator;
        /// <summary>
        /// When set, entrances are the ring of cells around the building's grid areas instead of
        /// the entrancePoints transforms, which are hidden in the inspector.
        /// </summary>
        [SerializeField] private bool usePerimeterEntrancePoints;
        [SerializeField, HideIf(nameof(usePerimeterEntrancePoints))] private Transform[] entrancePoints;
        [SerializeField] protected ExclemationIcon exclemationIcon;
        [SerializeField] private Sprite contextWindowIcon;

        /// <summary>
        /// Reads the savable fields through ReadWriteUtility, then the movement state, and only
        /// then rebuilds visuals so that on_ReadFinished sees the loaded values.
        /// </summary>
        public virtual bool Do_ReadData(SaveFileData saveData)
        {
            ReadWriteUtility.Do_ReadData(this, saveData);
            Movement.Do_ReadData(saveData);
            on_ReadFinished();
            return true;
        }

        public virtual bool Do_WriteData(out SaveFileData saveData)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, out saveData);
            Movement.Do_SaveData(saveData);
            on_SaveFinished();
            return true;
        }

        /// <summary>
        /// Same as the other overload, but the record is stored under the key the caller passes in
        /// place of the class's dataKey.
        /// </summary>
        public virtual bool Do_WriteData(string dataKey, out SaveFileData saveData)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, out saveData);
            Movement.Do_SaveData(saveData);
            on_SaveFinished();
            return true;
        }

        public string Get_PrefabKey() => prefabKey;
        public string Get_DataKey() => dataKey;
        public ID Get_ID() => id.IdValue;
        public string Get_BuildType() => buildTypeID.value;
        public BuildingDataEntry Get_DataEntry() => BuildingDatabase.Get_Entry(TypeID);
        
        /// <summary>
        /// Return the entrances as the tiles on the grid connected to the entrances.
        /// </summary>
        /// <param name="entrancePoints">All points found tied to the entrance.</param>
        /// <returns>True if at least one entrance was found.</returns>
        public virtual bool Get_EntranceGridPoints(out IEnumerable<Vector2Int> entrancePoints)
        {
            if (!Get_EntranceWorldPoints(out IEnumerable<Vector3> worldPoints))
            {
                entrancePoints = new Vector2Int[0];
                return false;
            }
            
            HashSet<Vector2Int> points = new HashSet<Vector2Int>();
            foreach (Vector3 point in worldPoints)
            {
                points.Add(Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(point));
            }

            entrancePoints = points;
            return points.Count != 0;
        }
        
        /// <summary>
        /// Returns false with an empty array when no entrance transforms are assigned; perimeter
        /// mode is handled by get_PerimeterEntrancePoints.
        /// </summary>
        public virtual bool Get_EntranceWorldPoints(out IEnumerable<Vector3> entrancePoints)
        {
            if (usePerimeterEntrancePoints)
            {
                return get_PerimeterEntrancePoints(out entrancePoints);
            }
            
            if (this.entrancePoints == null || this.entrancePoints.Length == 0)
            {
                entrancePoints = new Vector3[0];
                return false;
            }
            
            HashSet<Vector3> points = new HashSet<Vector3>();
            foreach (Transform entrance in this.entrancePoints)
            {
                points.Add(entrance.position);
            }

            entrancePoints = points;
            return points.Count != 0;
        }

        /// <summary>
        /// Without a GridBuilding the outputs are black and false; the subclasses shown override
        /// this with their own renderer or fence colors.
        /// </summary>
        public virtual bool Get_Color(out Color color)
        {
            if (GridBuilding == null)
            {
                color = Color.black;
                return false;
            }

            return GridBuilding.Get_Color(out color);
        }

        public virtual bool Get_DefaultColor(out Color color)
        {
            if (GridBuilding == null)
            {
                color = Color.black;
                return false;
            }

            color = GridBuilding.Get_DefaultColor();
            return true;
        }

        public virtual bool Get_CanBeColored()
        {
            if (GridBuilding == null)
            {
                return false;
            }

            return GridBuilding.Get_CanBeColored();
        }

        public virtual bool Get_CanDestroy() => true;
        public virtual bool Get_HasContextWindow() => false;

        /// <summary>
        /// The color is stored before the GridBuilding check, so it is saved even when no grid
        /// building is present; a null stored color is replaced by the default before it is
        /// applied.
        /// </summary>
        public virtual void Do_SetColor(Color color)
        {
            buildingColor.colorValue = color;
            
            if (GridBuilding == null)
            {
                return;
            }

            if (buildingColor.isNull)
            {
                Get_DefaultColor(out color);
            }

            GridBuilding.Do_SetColor(color);
        }

        public virtual void Do_SelfDestruct()
        {
            Destroy(gameObject);
        }
        
        public void Do_StartUpgrading(int upgradeTime, string upgradeTo)
        {
            buildTimeLeft.value = upgradeTime;
            buildTypeID.value = upgradeTo;
            // The stored build time is the buildTime from the database entry of the target type.
            buildTimeLeft.value = BuildingDatabase.Get_Entry(upgradeTo).buildTime;
            isBuildingIndicator.SetActive(true);
        }

        /// <summary>
        /// Moves the pending build type into typeID and resets the build state to not building.
        /// </summary>
        public virtual void Do_FinishUpgrading()
        {
            typeID.value = buildTypeID.value;
            buildTimeLeft.value = -1;
            buildTypeID.value = string.Empty;
        }

        public virtual void Do_ShowContextWindow()
        {
            
        }

        public virtual void On_StartOfDay(int day)
        {
        }

        /// <summary>
        /// Counts down once per day while time remains, and stops at 0; the value only returns to
        /// -1 through Do_FinishUpgrading.
        /// </summary>
        public virtual void On_EndOfDay(int day)
        {
            if (BuildTimeLeft > 0)
            {
                buildTimeLeft.value--;
            }
        }

        public virtual void On_Placed()
        {
        }
        
        /// <summary>
        /// For each grid area, adds the cells just outside each edge, using the building's own
        /// position as origin, with a 0.5 offset to reach cell centres. For a 2x3 area that gives x
        /// 0..1 at z -1 and z 3, plus z 0..2 at x -1 and x 2: 10 points with no corners. It returns
        /// true even when there are no areas.
        /// </summary>
        protected virtual bool get_PerimeterEntrancePoints(out IEnumerable<Vector3> entrancePoints)
        {
            HashSet<Vector3> entrances = new HashSet<Vector3>();
            IEnumerable<GridArea> gridAreas = Movement.Get_GridAreas();

            Vector3 offset = new Vector3(0.5f, 0, 0.5f);
            
            foreach (GridArea area in gridAreas)
            {
                GridArea gridArea = area;

                Vector3 point = new Vector3();
                for (int x = 0; x < gridArea.size.x; x++)
                {
                    point.x = x;
                    point.z = -1;
                    entrances.Add(transform.position + point + offset);
                    
                    point.z = gridArea.size.y;
                    entrances.Add(transform.position + point + offset);
                }
                
                for (int z = 0; z < gridArea.size.y; z++)
                {
                    point.z = z;
                    point.x = -1;
                    entrances.Add(transform.position + point + offset);
                    
                    point.x = gridArea.size.x;
                    entrances.Add(transform.position + point + offset);
                }
            }
            entrancePoints = entrances;
            
            return true;
        }
        
        /// <summary>
        /// Each part is checked for null first, so a building without a grid building, touch mesh
        /// or indicator still loads. The saved color is reapplied last through the overridable
        /// Do_SetColor.
        /// </summary>
        protected virtual void on_ReadFinished()
        {
            if (GridBuilding != null)
            {
                GridBuilding.Do_SetBuilding();
            }

            if (touchableMesh != null)
            {
                touchableMesh.Do_SetTouchableMesh();
            }

            if (isBuildingIndicator != null)
            {
                isBuildingIndicator.SetActive(BuildTimeLeft != -1);
            }
            
            Color color = buildingColor.colorValue;
            Do_SetColor(color);
        }

        protected virtual void on_SaveFinished()
        {
        }

        /// <summary>
        /// Pressing the building opens the shared building context menu for it.
        /// </summary>
        protected override void on_ObjectPressed()
        {
            Singleton<BuildingContextMenu>.Instance.Do_ShowContextMenu(this);
        }

        /// <summary>
        /// In the editor, draws a half-size green wire square just above the ground at each
        /// entrance point of the selected building.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!Get_EntranceWorldPoints(out IEnumerable<Vector3> entrancePoints))
            {
                return;
            }
            
            Gizmos.color = Color.green;

            // The -0.5 makes each square 0.5 units wide instead of a full 1-unit cell.
            float size = -0.5f;
            foreach (Vector3 point in entrancePoints)
            {
                Gizmos.DrawWireCube(new Vector3(point.x, 0.01f, point.z), new Vector3(1 + size, 0.02f, 1 + size));
            }
        }
    }
}
