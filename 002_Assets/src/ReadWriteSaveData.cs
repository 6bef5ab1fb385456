/*
 * Base class for objects saved as one SaveFileData entry under the key from Get_DataKey. Reading
 * and writing go through ReadWriteUtility's reflection over SavableValue members, and subclasses
 * can react in the two finished hooks.
 */
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// Inherit <see cref="ReadWriteSaveData"/> if you need to save and or load instances.
    /// </summary>
    public abstract class ReadWriteSaveData : IReadWriteSaveData
    {
        public abstract string Get_DataKey( );

        public virtual bool Do_ReadData( SaveFileData saveData )
        {
            string dataKey = Get_DataKey();

            // On a key mismatch it logs both keys and returns false without calling
            // on_ReadFinished.
            if (saveData.Get_IsKeyMatch(dataKey) == false)
            {
                Debug.LogError($"{saveData.Get_Key()} != {dataKey}");
                return false;
            }

            bool success = ReadWriteUtility.Do_ReadData(this, saveData);

            // Runs even when the utility reports failure.
            on_ReadFinished();

            return success;
        }

        public virtual bool Do_WriteData( out SaveFileData saveData )
        {
            bool success = ReadWriteUtility.Do_WriteData(Get_DataKey(), this, out saveData);

            on_WriteFinished();

            return success;
        }

        /// <summary>
        /// Same as the overload above, except the entry is created under dataKey in place of
        /// Get_DataKey().
        /// </summary>
        public virtual bool Do_WriteData( string dataKey, out SaveFileData saveData )
        {
            bool success = ReadWriteUtility.Do_WriteData(dataKey, this, out saveData);

            on_WriteFinished();

            return success;
        }

        protected virtual void on_ReadFinished( ) { }
        protected virtual void on_WriteFinished( ) { }
    }
}
