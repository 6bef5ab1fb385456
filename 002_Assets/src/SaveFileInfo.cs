/*
 * Metadata for one save, stored under the "info" data key: the real save moment as six integers in
 * UTC, the in-game day, the level, and the save-format version. Reading and writing go through
 * ReadWriteUtility. Get_HasPlayed decides whether the stored date can be used. The SaveFile
 * constructor fills the fields by reading them from an existing file.
 */
using System;

namespace SELTAVEL
{
    public class SaveFileInfo : ReadWriteSaveData
    {
        #region Constants

        public const int currentSaveVersion = 2;
        public const string dataKey = "info";
        public GameDate GameDate => new GameDate(day.value);
        public int Level => level.value;
        public int SaveVersion => saveVersion.value;

        #endregion

        #region Savable Variables

        private SavableArray_Int saveDate = new("savedate", 6);
        private SavableInt day = new("day");
        private SavableInt level = new("level");
        private SavableInt saveVersion = new("saveversion");

        #endregion
        #region Constructor

        public SaveFileInfo(int day, int level, int version)
        {
            this.day.value = day;
            this.level.value = level;
            saveVersion.value = version;
        }

        public SaveFileInfo(SaveFile saveFile)
        {
            Do_ReadData(saveFile);
        }

        #endregion

        #region Functions: override
        
        public override string Get_DataKey()
        {
            return dataKey;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns DateTime.MinValue when no usable date is stored. Otherwise it builds the date
        /// from year, month, day, hour, minute and second in that order, the same order
        /// Do_SetSaveDate writes them.
        /// </summary>
        public DateTime Get_SaveDate()
        {
            if (!Get_HasPlayed())
            {
                return DateTime.MinValue;
            }
            
            return new DateTime(saveDate.value[0], saveDate.value[1], saveDate.value[2], saveDate.value[3], saveDate.value[4], saveDate.value[5]);
        }

        /// <summary>
        /// The date counts as set only when there are exactly six parts and the first one, the
        /// year, is positive.
        /// </summary>
        public bool Get_HasPlayed()
        {
            return saveDate.value != null && saveDate.value.Length == 6 && saveDate.value[0] > 0;
        }

        public void Do_SetSaveDate()
        {
            var utcNow = DateTime.UtcNow;
            saveDate.value = new[] {utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, utcNow.Minute, utcNow.Second};
        }
        #endregion

        #region Functions: ReadWriteSaveData

        /// <summary>
        /// Reads with the constant dataKey, while Do_WriteData uses Get_DataKey(). Both resolve to
        /// "info".
        /// </summary>
        public bool Do_ReadData(SaveFile saveFile)
        {
            return ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);
        }

        public bool Do_WriteData(SaveFile saveFile)
        {
            return ReadWriteUtility.Do_WriteData(Get_DataKey(), this, saveFile);
        }

        #endregion
    }
}
