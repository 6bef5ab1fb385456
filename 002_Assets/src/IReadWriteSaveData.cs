/*
 * Contract for objects that load from and save to SaveFileData, reporting success as a bool,
 * optionally under a given data key.
 */
using UnityEngine;

namespace SELTAVEL
{
    public interface IReadWriteSaveData
    {
        public bool Do_ReadData(SaveFileData saveData);
        public bool Do_WriteData(out SaveFileData saveData);
        public bool Do_WriteData(string dataKey, out SaveFileData saveData);
        public string Get_DataKey();
    }
}
