/*
 * Contract for objects that read their state from, and write it into, a SaveFile.
 */
using UnityEngine;

namespace SELTAVEL
{
    public interface IReadWriteSaveFile
    {
        public void Do_ReadData(SaveFile saveFile);
        public void Do_WriteData(SaveFile saveFile);
    }
}
