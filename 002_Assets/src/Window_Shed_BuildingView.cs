/*
 * Fills the detail panel for the selected shed entry with its name, blueprint, new-or-upgrade
 * label, costs, size, build time and description. The build button is enabled only when the entry
 * passes the unlock check. Do_SetEmpty resets every field and disables the button, and a press of
 * the button hands the stored entry to the callback given in Do_SetView.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class Window_Shed_BuildingView : MonoBehaviour
	{
		[SerializeField]
		private LocalizationText nameText;

		[SerializeField]
		private RawImage blueprintImage;
		[SerializeField]
		private Texture2D emptyBlueprintTexture;

		[SerializeField]
		private GameObject isNewBuildingText;
		[SerializeField]
		private GameObject isUpgradeText;

		[SerializeField]
		private TextMeshProUGUI constructionCostsText;
		[SerializeField]
		private TextMeshProUGUI weeklyCostsText;
		[SerializeField]
		private TextMeshProUGUI sizeText;
		[SerializeField]
		private LocalizationText timeText;

		[SerializeField]
		private MH_Button buildButton;

		[SerializeField]
		private LocalizationText descriptionText;

		private BuildingDataEntry dataEntry;
		private Action<BuildingDataEntry> onBuild;

		// ##################
		// PUBLIC
		// ##################

		private void Awake()
		{
			buildButton.onInteracted.AddListener(on_BuildButton);
		}

		public void Do_SetView(BuildingDataEntry dataEntry, Texture2D blueprint, Action<BuildingDataEntry> onBuild, int shedStage, bool skipUnlockCheck = false)
		{
			this.dataEntry = dataEntry;
			this.onBuild = onBuild;

			//calculate values:
			int constructionCosts = Window_Shed.Get_ConstructionCost(BuildingDatabase.Get_BuildCost(dataEntry.typeID));

			//fill in:
			nameText.Do_SetText(dataEntry.name);
			blueprintImage.texture = blueprint;

			// Exactly one of the two labels is active, chosen by isUpgraded.
			isNewBuildingText.SetActive(!dataEntry.isUpgraded);
			isUpgradeText.SetActive(dataEntry.isUpgraded);

			constructionCostsText.text = FinanceManager.Do_FormatMoney(Mathf.RoundToInt(constructionCosts), "green");
			weeklyCostsText.text = FinanceManager.Do_FormatMoney(dataEntry.weeklyCosts, "green");
			sizeText.text = dataEntry.sizeString;

			// Build time selects the label text. A value of 0 or less, including -1, gives the
			// immediate text, 1 gives the singular text, and for example 3 gives the plural text
			// with the argument "3".
			if (dataEntry.buildTime <= 0)
				timeText.Do_SetText(new LocString("Localization_Windows", "[WIN_SHED_BUILDTIME_IMMEDIATE]"));
			else if (dataEntry.buildTime == 1)
				timeText.Do_SetText(new LocString("Localization_Windows", "[WIN_SHED_BUILDTIME_ONE]"));
			else if (dataEntry.buildTime > 1)
				timeText.Do_SetText(new LocString("Localization_Windows", "[WIN_SHED_BUILDTIME_PLURAL]", new string[] { dataEntry.buildTime.ToString() }));

			descriptionText.Do_SetText(dataEntry.buildDescription);

			//check available:
			bool canBuild = skipUnlockCheck || BuildingDatabase.Get_CanConstructBuilding(dataEntry, shedStage);
			buildButton.Do_SetInputEnabled(canBuild);
		}

		public void Do_SetEmpty()
		{
			Debug.Log("EMPTY");

			//fill in:
			nameText.Do_SetText(LocString.Null);
			// Clears every field so nothing from the previously selected entry stays visible.
			blueprintImage.texture = emptyBlueprintTexture;

			isNewBuildingText.SetActive(false);
			isUpgradeText.SetActive(false);

			constructionCostsText.text = string.Empty;
			weeklyCostsText.text = string.Empty;
			sizeText.text = string.Empty;
			timeText.Do_SetText(LocString.Null);

			descriptionText.Do_SetText(LocString.Null);

			//check available:
			buildButton.Do_SetInputEnabled(false);
		}

		// ##################
		// PRIVATE
		// ##################

		private void on_BuildButton()
		{
			// Returns the entry passed to the last Do_SetView. With no callback set, the press
			// does nothing.
			onBuild?.Invoke(dataEntry);
		}
	}
}
