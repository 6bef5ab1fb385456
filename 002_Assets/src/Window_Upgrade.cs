/*
 * Shows the building that the given building upgrades into, using a blueprint texture named
 * "blueprint_" plus its type ID, or the default one. When the view's confirm callback fires, it
 * starts the upgrade through Window_Shed.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Upgrade : Window
    {
        [SerializeField] Window_Shed_BuildingView buildingView = null;
        [SerializeField] Texture2D[] blueprintImages = null;
        [SerializeField] Texture2D defaultBlueprint = null;

        Instance_Building building;

        public void Do_SetWindow(Instance_Building building)
        {
            this.building = building;

            BuildingDataEntry dataEntry = building.Get_DataEntry();
            // A building with no upgrade target logs its type ID and closes the window at once.
            if (string.IsNullOrEmpty(dataEntry.upgradeTo))
            {
                Debug.LogError(dataEntry.typeID);
                do_Close();
                return;
            }
            
            dataEntry = BuildingDatabase.Get_Entry(dataEntry.upgradeTo);

            buildingView.Do_SetView(dataEntry, get_BlueprintImage(dataEntry.typeID), do_StartUpgrade, BuildingManager.Instance.Get_HighestShedStage());
        }

        private Texture2D get_BlueprintImage(string typeID)
        {
            foreach (Texture2D texture in blueprintImages)
                if (texture.name == "blueprint_" + typeID) return texture;
            return defaultBlueprint;
        }

        private void do_StartUpgrade(BuildingDataEntry dataEntry)
        {
            // The window closes only after the upgrade is handed to Window_Shed.
            Window_Shed.Do_Upgrade(dataEntry, building, false);
            do_Close();
        }
    }
}
