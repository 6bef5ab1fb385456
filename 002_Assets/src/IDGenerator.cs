/*
 * Hands out new IDs from one counter that is saved and restored as the "idgenerator" entry of a
 * save file.
 */
using MiriNor;

using UnityEngine;

namespace SELTAVEL
{
    public class IDGenerator : SingletonCreator<IDGenerator>
    {
        #region Data

        public const string dataKey = "idgenerator";

        public const string nextIdKey = "nextid";
        private SavableInt idGenerator = new SavableInt(nextIdKey);

        #endregion

        public ID Get_NewID( )
        {
            // Increments before returning, so a stored 4 yields ID 5 and stores 5; a counter at 0
            // gives 1 first, not the null value.
            idGenerator.value += 1;

            return new ID(idGenerator.value);
        }

        public void Do_ReadData( SaveFile saveFile )
        {
            // If no entry exists, the counter keeps its current value.
            if (saveFile.Get_FirstSaveData(dataKey, out SaveFileData saveFileData) == false)
            {
                return;
            }

            idGenerator.Do_Load(saveFileData);
        }

        public void Do_WriteData( SaveFile saveFile )
        {
            SaveFileData saveFileData = new SaveFileData(dataKey);
            idGenerator.Do_Save(saveFileData);
            saveFile.Do_AddData(saveFileData);
        }
    }
}
