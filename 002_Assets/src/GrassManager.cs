/*
 * Manages grass patches that overgrow the grid. Each start of day, new patches are placed on
 * shuffled grid points that the mask marks Tileable, and clicking a patch cuts it and hands it to
 * Recycler. Positions are saved as a string of "x#y" entries joined by "%" and rebuilt from that
 * string on load. Appeal falls by about one for every three patches.
 */
namespace SELTAVEL
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using MiriNor;
	using NaughtyAttributes;
	using UnityEngine;

	public class GrassManager : Singleton<GrassManager>, IStartOfDay
	{
		public int GrassCount { get { return this.grassList.Count; } }

		#region Constants

		public const string dataKey = "grass";
		public const string grassStringKey = "positions";

        // balancing
        private const float minDailyGrassPercentage = 0.01f;
        private const float maxDailyGrassPercentage = 0.1f;
        private const int maxGrassPerDay = 5;

        #endregion

        #region Public Methods

        /// <summary>
        /// Existing grass is cleared first so loaded positions do not add to patches already
        /// present. After the read under dataKey, the positions are parsed from grassString.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile)
        {
            this.Do_RemoveAllGrass();

            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);

            var positions = do_ReadGrassString(this.grassString.value);
            do_CreateGrass(positions);
        }

        /// <summary>
        /// The positions are encoded into grassString before the write call, so the saved string
        /// reflects the current patches.
        /// </summary>
        public void Do_WriteData(SaveFile saveFile)
        {
            var positions = this.get_GrassPositions();
            this.grassString.value = GrassManager.do_WriteGrassString(positions);

            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
        }

        /// <summary>
        /// Nine patches give -3; four give -1.33, which rounds to -1.
        /// </summary>
        public int Get_Appeal()
            => Mathf.RoundToInt(this.grassList.Count / -3f);

        /// <summary>
        /// Uses a HashSet, so patches sharing a cell appear once; the private get_GrassPositions
        /// keeps duplicates.
        /// </summary>
        public IEnumerable<Vector2Int> Get_GrassPositions()
        {
			var resultSet = new HashSet<Vector2Int>();

            foreach (var i in this.grassList)
                resultSet.Add(i.Movement.Get_Position());

            return resultSet;
        }

		public IEnumerable<OvergrownGrass> Get_Grass()
			=> this.grassList.ToArray();

		private void do_CreateGrass(IEnumerable<Vector2Int> positions)
		{
			if (positions == null || positions.Count() == 0)
				return;

			Recycler.MatchCount(positions.Count(), ref this.grassList, this.grassPrefab, this.grassParent);

			for (var i = 0; i < grassList.Count; i++)
			{
				// Positions are indexed by the list index, so this relies on grassList holding no
				// more entries than positions after MatchCount.
				this.grassList[i].Movement.Do_SetGridPosition(positions.ElementAt(i));
				this.grassList[i].Do_SetGrass(this.on_GrassClicked);
			}
		}

		#endregion


		#region Public Methods

        /// <summary>
        /// Places up to the requested number of patches on shuffled eligible points.
        /// </summary>
        public void Do_AddGrass(int amount)
        {
			var points = this.get_FreePoints();
			this.do_AddNewGrass(points, amount);
        }

        /// <summary>
        /// Removes only the first patch found at the cell. Returning right after Remove matters,
        /// because changing the list and then continuing the foreach would throw.
        /// </summary>
        public bool Do_RemoveGrass(Vector2Int gridPosition)
        {
            foreach (var grass in this.grassList)
            {
                if (grass.Movement.Get_Position() != gridPosition)
                    continue;

                this.grassList.Remove(grass);
                grass.Do_SelfDestruct();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears every patch on each cell of every grid area under the object. It returns true
        /// whether or not anything was removed.
        /// </summary>
        public bool Do_RemoveGrass(GridObject underGridObject)
        {
            foreach (var at in underGridObject.Movement.Get_GridAreaTransforms())
            {
                var area = at.Get_GridArea();

                foreach (var p in area.Get_GridPoints())
                    this.Do_RemoveGrass(p);
            }

            return true;
        }

        #endregion


        #region Private Methods

        public void On_StartOfDay(int day)
        {
            var freePoints = this.get_FreePoints();
            var grassAmount = Mathf.RoundToInt(freePoints.Count() * PredRandom.Range(minDailyGrassPercentage, maxDailyGrassPercentage));
            grassAmount = Mathf.Min(grassAmount, maxGrassPerDay);

            this.do_AddNewGrass(freePoints, grassAmount);
        }

		[Button("Remove all grass", EButtonEnableMode.Editor)]
        [ContextMenu("Remove all grass")]
        public void Do_RemoveAllGrass()
        {
            Recycler.Store(ref this.grassList);
        }

        private IEnumerable<Vector2Int> get_FreePoints()
		{
            GridManager.Instance.Grid.Get_GridInfo(out var offset, out var size);
			// Subtracting offset turns the range into loop counts. For example, offset (-5,-5)
			// with size (5,5) gives bounds (10,10), and x runs from -5 to 4.
			var bounds = size - offset;

            var gridMask = GridMask.Construct();
            var gridPoints = new List<Vector2Int>();

            // One Vector2Int is reused, but as a struct each Add stores a copy, so later changes
            // do not affect earlier entries.
            var valid = new Vector2Int();

            for (var x = 0; x < bounds.x; x++)
            {
                valid.x = offset.x + x;

                for (var z = 0; z < bounds.y; z++)
                {
                    valid.y = offset.y + z;

                    if (gridMask.Get_HasRequiredPermission(valid, GridAreaPermission.Tileable))
                        gridPoints.Add(valid);
                }
            }

            // The shuffle makes taking the first N points pick random cells.
            FrankRandom.Do_ShuffleList(ref gridPoints);

			return gridPoints;
        }

		private IEnumerable<Vector2Int> get_GrassPositions()
        {
			var positions = new List<Vector2Int>();

			foreach (var i in this.grassList)
				positions.Add(i.Movement.Get_Position());

			return positions;
        }

		[Button("Add grass", EButtonEnableMode.Editor)]
		private void do_AddGrass()
		{
            // The editor button runs one day's growth; On_StartOfDay ignores its day argument.
            this.On_StartOfDay(0);
        }

        private void do_AddNewGrass(IEnumerable<Vector2Int> freePoints, int newGrassCount)
        {
            var newGrass = new List<OvergrownGrass>();

            Recycler.MatchCount(newGrassCount, ref newGrass, this.grassPrefab, this.grassParent);
            var freePointCount = freePoints.Count();

            // Points are taken in their shuffled order, one per new patch.
            for (var i = 0; i < newGrassCount; i++)
            {
                // If there are fewer eligible points than requested patches, the reached index is
                // logged and positioning stops.
                if (i >= freePointCount)
                {
                    Debug.LogError(i);
                    break;
                }

                newGrass[i].Movement.Do_SetGridPosition(freePoints.ElementAt(i));
                newGrass[i].Do_SetGrass(this.on_GrassClicked);
            }

            grassList.AddRange(newGrass);
        }

        private void on_GrassClicked(OvergrownGrass grass)
        {
            // The cut sound plays at the patch's world position before the patch is handed to
            // Recycler.
            AudioManager.Do_Play(this.cutSound, AudioManager.Channel.SFX, grass.transform.position);

			// The patch is stored with Recycler whether or not the list held it.
			if (this.grassList.Contains(grass))
				this.grassList.Remove(grass);

            Recycler.Store(grass);
        }

        #endregion


        #region Static Methods

        /// <summary>
        /// Encodes positions as "x#y" entries joined by "%", with no separator after the last one.
        /// For example, (1,2),(3,-4) becomes "1#2%3#-4". Null or empty input gives an empty string.
        /// </summary>
        public static string do_WriteGrassString(IEnumerable<Vector2Int> positions)
        {
			var gStr = string.Empty;

			if (positions == null || positions.Count() == 0)
				return gStr;

			var c = positions.Count();
			Vector2Int v = default;

			for (var i = 0; i < c; i++)
			{
				v = positions.ElementAt(i);
				gStr += string.Join('#', v.x, v.y);

				if (i == c - 1)
					break;
				else
					gStr += "%";
			}

			return gStr;

        }

        /// <summary>
        /// Reverses do_WriteGrassString. Entries without exactly two parts, or with a non-integer
        /// part, are logged and skipped, so "1#2%x#3" yields only (1,2). Null or whitespace input
        /// gives an empty list.
        /// </summary>
        public static IEnumerable<Vector2Int> do_ReadGrassString(string grassString)
        {
            var gList = new List<Vector2Int>();

			if (string.IsNullOrWhiteSpace(grassString)) 
				return gList;

			var g = grassString.Split('%');

			foreach (var gs in g)
			{
				var v = gs.Split('#');

				if (v.Length != 2)
				{
					Debug.LogError(gs);
					continue;
				}

				var a = int.TryParse(v[0], out var v0);
				var b = int.TryParse(v[1], out var v1);

				if (!(a && b))
				{
					Debug.LogError(gs);
					continue;
				}

				var position = new Vector2Int(v0, v1);
				gList.Add(position);
			}

			return gList;

        }

        #endregion


        #region Inspector Fields

        [SerializeField] private OvergrownGrass grassPrefab;
		[SerializeField] private Transform grassParent;
		[SerializeField] private AudioClip cutSound;

		#endregion


		#region Private Variables

		/// <summary>
		/// Holds the encoded positions under grassStringKey between encoding and the save call.
		/// </summary>
		private SavableString grassString = new SavableString(grassStringKey, "");
		private List<OvergrownGrass> grassList = new List<OvergrownGrass>();

		#endregion
	}
}
