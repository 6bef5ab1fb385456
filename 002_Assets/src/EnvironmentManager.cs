/*
 * Holds the current season and pushes each change to the ground plane, every tree cluster and the
 * seasonal materials, then raises the static onSeasonSet event. It listens to TimeManager's
 * start-of-day event and updates the season only on day zero of a month, using the month number as
 * the season. Loading a save also takes the season from the current month and sets the gate. In
 * the editor, a clamped slider feeds the same Do_SetSeason path.
 */
namespace SELTAVEL
{
    using MiriNor;
    using NaughtyAttributes;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    public class EnvironmentManager : Singleton<EnvironmentManager>, IStartOfDay
    {
        #region Properties

        /// <summary>
        /// Starts at -1 so the first call with any real season passes the equality check in
        /// Do_SetSeason.
        /// </summary>
        public int season { get; private set; } = -1;

        #endregion


        #region Events and Observers

        /// <summary>
        /// Static, so listeners can subscribe without a manager instance; subscribers stay attached
        /// to the same event object.
        /// </summary>
        public static UnityEvent<int> onSeasonSet { get; private set; } = new UnityEvent<int>();

		#endregion

        #region MonoBehaviour Lifecycle

        /// <summary>
        /// Subscribed here and removed in OnDestroy, so a destroyed manager stops receiving day
        /// events.
        /// </summary>
        private void Start() => TimeManager.onStartOfDay.AddListener(this.On_StartOfDay);

        protected override void OnDestroy()
        {
            base.OnDestroy();

            TimeManager.onStartOfDay.RemoveListener(this.On_StartOfDay);
        }

        #endregion


        #region Public Methods

        public void Do_SetSeason(int season)
        {
            // A repeated season is ignored, so listeners and materials are touched only on an
            // actual change.
            if (this.season == season)
                return;

            this.season = season;
            this.plane.Do_ForceSeason(season);

            foreach (var cluster in this.treeClusters)
                cluster.Do_SetSeason(season);

            // repaint tiles
            var min = 0.25f * season;

            foreach (var mat in seasonMaterials)
                mat.SetVector("_BaseMap_ST", new Vector4(1, 1, min, 0));

            onSeasonSet.Invoke(season);
        }

        public void Do_ReadData(SaveFile saveFile)
        {
            // The month is used as the season index here, the same as in On_StartOfDay.
            this.Do_SetSeason(TimeManager.Instance.CurrentDate.month);
            this.gate.Do_SetGate();
        }

        public void Do_RebuildFence(IEnumerable<GridArea> gridAreas)
            => this.fenceManager.Do_SetFence(gridAreas);

        public void Do_CheckAreTreesInsideGrid()
        {
            foreach (var cluster in treeClusters)
                cluster.Do_CheckAreTreesInsideGrid();
        }

        #endregion



        #region Private Methods

        #endregion


        #region System Callbacks

        public void On_StartOfDay(int day)
        {
            // The day argument is not consulted; the current date is read from TimeManager, and
            // only day zero of a month triggers a change.
            if (TimeManager.Instance.CurrentDate.day != 0)
                return;

            Do_SetSeason(TimeManager.Instance.CurrentDate.month);
        }

        #endregion

        #region Inspector Fields

        [SerializeField] private Env_Tree_Cluster[] treeClusters;
        [SerializeField] private GridSubPlane[] subGrids;
		[SerializeField] private Env_FenceManager fenceManager;
	    [SerializeField] private Env_Gate gate;
        [SerializeField] private Env_Plane plane;

        [SerializeField] private Material[] seasonMaterials;

        #endregion


        #region NaughtyAttributes

        [Button("Generate trees", EButtonEnableMode.Editor)]
		private void do_GenerateTrees()
		{
		}

        [Button("Check sub grids", EButtonEnableMode.Editor)]
        private void do_CheckSubGrids()
        {
            foreach (var cluster in treeClusters)
                cluster.Do_CheckSubGrids(subGrids);
        }

        /// <summary>
        /// Range limits the inspector value to 0–3, and OnValueChanged applies it at once through
        /// Do_SetSeason.
        /// </summary>
        [Range(0, 3)]
        [SerializeField]
        [OnValueChanged("do_SetSeason")]
        private int setSeason;
        private void do_SetSeason() => this.Do_SetSeason(this.setSeason);

        #endregion
    }
}
