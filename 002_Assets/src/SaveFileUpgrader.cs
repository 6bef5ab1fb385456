/*
 * Reads the save version from a save file's info record through SaveFileInfo. A null save file
 * returns without doing anything.
 */
using UnityEngine;


namespace SELTAVEL
{
    public static class SaveFileUpgrader
    {
        #region Functions: Static

        public static void Do_Validate(ref SaveFile saveFile)
        {
            if (saveFile == null)
            {
                return;
            }

            SaveFileInfo saveFileInfo = new(saveFile);

            var saveVersion = saveFileInfo.SaveVersion;
        }

        #endregion

    }
}
