/*
 * Shows a radial menu of actions for one chosen building. Do_ShowContextMenu closes the dog,
 * character and horse menus, stores the building and opens the menu at the building's middle
 * point. The override do_EnableContextButtons decides which buttons appear from the building's
 * current state. Each button handler first closes the menu and then acts on the stored building,
 * so every handler depends on Do_ShowContextMenu having run before it.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.Image;

namespace SELTAVEL
{
    public class BuildingContextMenu : RadialContextMenu<BuildingContextMenu>
    {
        [Header("Building Context Menu")]
        [SerializeField] private RadialContextMenuButton destroyButton;
        [SerializeField] private RadialContextMenuButton moveButton;
        [SerializeField] private RadialContextMenuButton paintButton;
        [SerializeField] private RadialContextMenuButton upgradeButton;
        [SerializeField] private RadialContextMenuButton constructionButton;
        [SerializeField] private RadialContextMenuButton openWindowButton;
        [SerializeField] private Image openWindowButtonImage;
        [SerializeField] private RadialContextMenuButton zoomButton;

        /// <summary>
        /// Set by Do_ShowContextMenu and read by every button handler and by get_CanUpgrade; it is
        /// not cleared when the menu closes.
        /// </summary>
        private Instance_Building building;

        protected override void Awake()
        {
            base.Awake();
            destroyButton.     Do_Subscribe(on_DestroyButton);
            moveButton.        Do_Subscribe(on_MoveButton);
            paintButton.       Do_Subscribe(on_PaintButton);
            upgradeButton.     Do_Subscribe(on_UpgradeButton);
            constructionButton.Do_Subscribe(on_ConstructionButton);
            openWindowButton.  Do_Subscribe(on_ContextButton);
            zoomButton.        Do_Subscribe(on_ZoomButton);
        }

        public void Do_ShowContextMenu(Instance_Building building)
        {
            DogContextMenu.Instance.Do_CloseUI();
            CharacterContextMenu.Instance.Do_CloseUI();
            HorseContextMenu.Instance.Do_CloseUI();
            this.building = building;
            Transform transform = building.Movement.Get_MiddlePoint();
            float? minZoomPercentage = null;

            // Zoom is raised only when it is below one half: at 0.3 the menu passes a minimum of
            // 0.5, while at 0.7 it passes null so no minimum is requested.
            if (CameraControls.Instance.Get_ZoomPercentage() < 0.5f)
                minZoomPercentage = 0.5f;

            do_ShowContextMenu(transform, minZoomPercentage);
        }

        /// <summary>
        /// Reports whether the building can be upgraded now, and the upgrade price. The cost is the
        /// target entry's value minus the current entry's value, scaled by the active construction
        /// price event and rounded: values 100 and 250 with a multiplier of 1.2 give 150 and then
        /// 180. It returns false with -1 when the entry names no upgrade target. It also returns
        /// false while the building is under construction, or when the database rejects the target
        /// for the highest shed stage.
        /// </summary>
        protected bool get_CanUpgrade(BuildingDataEntry dataEntry, out int upgradeCosts)
        {
            if (string.IsNullOrEmpty(dataEntry.upgradeTo))
            {
                upgradeCosts = -1;
                return false;
            }

            BuildingDataEntry upgradeEntry = BuildingDatabase.Get_Entry(dataEntry.upgradeTo);

            upgradeCosts = upgradeEntry.value - dataEntry.value;

            if (upgradeCosts == -1)
                return false;

            float multiplier = EventManager.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Construction);
            upgradeCosts = Mathf.RoundToInt(upgradeCosts * multiplier);
            // From here on dataEntry refers to the upgrade target, so the final construction check
            // tests the target building, not the current one.
            dataEntry = upgradeEntry;

            // The highest shed stage is handed to the database check that decides whether the
            // target may be built.
            int highestStage = BuildingManager.Instance.Get_HighestShedStage();

            // building is still in construction
            if (building.BuildTimeLeft >= 0)
                return false;

            return BuildingDatabase.Get_CanConstructBuilding(dataEntry, highestStage);
        }

        protected override void do_EnableContextButtons()
        {
            BuildingDataEntry dataEntry = building.Get_DataEntry();

            // Buttons are shown or hidden with SetActive, so each one is set every time the menu
            // opens. Destroy needs the type to be buildable, its build unlock owned, and the
            // building itself to allow it.
            destroyButton     .gameObject.SetActive(dataEntry.canBuild && UnlockManager.Instance.Get_HasUnlock(dataEntry.buildUnlock) && building.Get_CanDestroy());
            moveButton        .gameObject.SetActive(building.Movement.Get_CanMove());
            paintButton       .gameObject.SetActive(building.Get_CanBeColored());
            upgradeButton     .gameObject.SetActive(get_CanUpgrade(dataEntry, out _));
            // A BuildTimeLeft of zero or more means construction is still running; get_CanUpgrade
            // uses the same test to block upgrades.
            constructionButton.gameObject.SetActive(building.BuildTimeLeft >= 0);
            openWindowButton  .gameObject.SetActive(building.Get_HasContextWindow());
            // The window button takes the icon of the current building each time, because one menu
            // serves all buildings.
            openWindowButtonImage.sprite = building.ContextWindowIcon;
            zoomButton        .gameObject.SetActive(true);
        }

        private void on_DestroyButton()
        {
            Do_CloseUI();
            // Destruction happens only in the popup's confirm callback. The type ID is logged
            // before the destroy call.
            Window_Popup.Show(new LocString("Localization_Buildings", "[CONSTRUCTION_DESTROY]"), delegate
            {
                Analytics.Do_LogDestroyBuilding(building.TypeID);
                BuildingManager.Instance.Do_DestroyInstance(building);
            }, null);
        }
        private void on_MoveButton()
        {
            Do_CloseUI();
            building.Movement.Do_MoveGridObject();
        }
        private void on_PaintButton()
        {
            Do_CloseUI();
            building.Get_Color(out Color color);
            building.Get_DefaultColor(out Color defaultColor);

            // The picker receives the current and default colours, and the building's Do_SetColor
            // is given for both callbacks.
            ColorPicker.Instance.Do_PickColor(color, defaultColor, building.Do_SetColor, building.Do_SetColor);
        }
        private void on_UpgradeButton()
        {
            Do_CloseUI();
            WindowManager.Instance.Do_AddWindow<Window_Upgrade>(false).Do_SetWindow(building);
        }
        private void on_ConstructionButton()
        {
            Do_CloseUI();
            // A BuildTimeLeft of 0 picks the tomorrow text. Any other value is shown plus one, so
            // 2 is displayed as 3.
            Window_Popup.Show(building.BuildTimeLeft == 0 ? new LocString("Localization_Buildings", "[CONSTRUCTION_DURATION_TOMORROW]") : new LocString("Localization_Buildings", "[CONSTRUCTION_DURATION_LONGER]", (building.BuildTimeLeft + 1).ToString()), false);
        }
        private void on_ContextButton()
        {
            Do_CloseUI();
            building.Do_ShowContextWindow();
        }
        private void on_ZoomButton()
        {
            Do_CloseUI();

            // Centres the camera on the same middle point the menu was anchored to.
            CameraControls.Instance.Do_LookAtTransform(building.Movement.Get_MiddlePoint(), 0.8f, 1f);
        }
    }
}
