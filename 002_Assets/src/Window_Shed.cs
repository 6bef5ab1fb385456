/*
 * Drives the shed window that lists the buildings available at the shed's stage and starts
 * building or upgrading them. Do_SetWindow reads the stage and fills a list of listing rows and a
 * detail view. Choosing a row updates the highlight on every row and refills the view. The view's
 * build button reaches on_StartBuildSelected, which hands off to the static Do_Build or Do_Upgrade
 * and then closes the window. Those static methods compute the price, take payment through an
 * optional mortgage slider, and place the building or start the upgrade. While the window is
 * enabled it holds ResourceUI tokens for cash and mortgage.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class Window_Shed : Window_Building
	{
		#region INTERNAL_VISUAL

		[Header("Shed"), SerializeField]
		private Window_Shed_BuildingView buildView;

		[SerializeField]
		private Window_Shed_BuildingListing listingPrefab;
		[SerializeField]
		private SimpleLayout listingLayout;

		[SerializeField]
		private Texture2D[] blueprintImages;
		[SerializeField]
		private Texture2D defaultBlueprint;

		[SerializeField]
		private MH_Button tileButton;

		/// <summary>
		/// Every listing instantiated by do_SetOverview, used to update selection and lock state
		/// across all rows.
		/// </summary>
		private List<Window_Shed_BuildingListing> listings = new List<Window_Shed_BuildingListing>();

		#endregion

		#region INTERNAL_DATA

		/// <summary>
		/// Stage copied from the shed's data entry. It is passed to the listings and the view for
		/// their unlock checks.
		/// </summary>
		private int shedStage;
		private bool skipUnlockCheck;

		private ActionToken showCashToken;
		private ActionToken showMortgageToken;

		#endregion

		// ##################
		// PUBLIC
		// ##################

		protected override void Awake()
		{
			base.Awake();

			tileButton.onInteracted.AddListener(on_TileButton);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Tokens are refreshed on enable and handed back in OnDisable, so the hold on
			// ResourceUI's cash and mortgage tokens lasts only while this window is enabled.
			Singleton<ResourceUI>.Instance.showCashTokens.Do_RefreshToken(ref showCashToken);
			Singleton<ResourceUI>.Instance.showMortgageTokens.Do_RefreshToken(ref showMortgageToken);
		}

		private void OnDisable()
		{
			ActionToken.Do_Return(ref showCashToken);
			ActionToken.Do_Return(ref showMortgageToken);
		}

		public void Do_SetWindow(Instance_Shed shed)
		{
			base.Do_SetWindow(shed);

			var dataEntry = shed.Get_DataEntry();
			shedStage = dataEntry.stage;
			// Reset on every setup, so the listings and view use the real unlock rule for this
			// stage.
			skipUnlockCheck = false;

			var viewableData = BuildingDatabase.Get_ViewableEntries(shedStage);
			do_SetOverview(viewableData);

			tileButton.gameObject.SetActive(true);
		}

		// ##################
		// PRIVATE
		// ##################

		private Texture2D get_BlueprintImage(string typeID)
		{
			// The first texture named "blueprint_" plus the type id wins. For example, type id
			// "barn" matches a texture named "blueprint_barn". If none matches, defaultBlueprint
			// is returned.
			foreach (var img in blueprintImages)
				if (img.name == "blueprint_" + typeID)
					return img;

			return defaultBlueprint;
		}

		private void do_SetOverview(IEnumerable<BuildingDataEntry> data)
		{
			// With nothing to show, the layout is still rebuilt and the detail view is cleared, so
			// no stale entry stays displayed.
			if (data.Get_IsEmptyCollection())
			{
				listingLayout.BuildLayout();
				buildView.Do_SetEmpty();

				return;
			}

			Window_Shed_BuildingListing listing;
			BuildingDataEntry selectedDataEntry = null;

			foreach (var entry in data)
			{
				listing = Instantiate(listingPrefab, listingLayout.RectTransform);
				listings.Add(listing);

				listing.Do_SetListing(entry, get_BlueprintImage(entry.typeID), on_BuildListingSelected, shedStage, skipUnlockCheck);

				// Auto-selects the first unlocked entry in database order.
				if (selectedDataEntry == null && listing.isUnlocked)
					selectedDataEntry = entry;
			}

			// Runs only after every row exists, so locked rows are moved to the end as last
			// siblings in their original relative order.
			foreach (var _listing in listings)
				_listing.Do_CheckUnlocked();

			// The layout is built after the sibling reordering so that the locked rows are laid
			// out last.
			listingLayout.BuildLayout();

			if (selectedDataEntry == null)
			{
				buildView.Do_SetEmpty();

				// With no unlocked entry, every listing is given an empty id so the selection
				// circles are hidden.
				foreach (var _listing in listings)
					_listing.Do_SetSelected(string.Empty);
			}
			else on_BuildListingSelected(selectedDataEntry);
		}

		private void on_BuildListingSelected(BuildingDataEntry dataEntry)
		{
			// Each listing compares this id with its own entry and shows or hides its selection
			// circle to match.
			foreach (var _listing in listings)
				_listing.Do_SetSelected(dataEntry.typeID);

			buildView.Do_SetView(dataEntry, get_BlueprintImage(dataEntry.typeID), on_StartBuildSelected, shedStage, skipUnlockCheck);
		}

		private void on_StartBuildSelected(BuildingDataEntry dataEntry)
		{
			// Upgrades go through the building selector while new buildings go through grid
			// placement. Either way the shed closes right after the hand-off, so placement happens
			// with the window closed.
			if (dataEntry.isUpgraded) Do_Upgrade(dataEntry);
			else Do_Build(dataEntry, null, null);

			do_Close();
		}

		// ##################
		// STATIC
		// ##################

		public static int Get_ConstructionCost(int defaultCost)
		{
			// Price is the base cost times the active event multiplier, times 0.8 if the
			// construction discount buff is owned, rounded to the nearest int. Example: base 1000
			// with event 1.5 and the buff gives 1000 × 1.5 × 0.8 = 1200.
			float priceMultiplier = Singleton<EventManager>.Instance.Get_ActiveEventMultiplier(EventType.PriceChange_Construction);
			float buffMultiplier = Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Discount_Construction) ? 0.8f : 1.0f;

			return Mathf.RoundToInt(defaultCost * priceMultiplier * buffMultiplier);
		}

		public static void Do_Build(BuildingDataEntry dataEntry, System.Action<Instance_Building> onPlace = null, System.Action onCancel = null, bool isFree = false)
		{
			int costs = Get_ConstructionCost(BuildingDatabase.Get_BuildCost(dataEntry.typeID));

			// A free build still runs the placement flow but skips the mortgage slider and pays 0.
			if (isFree) costs = 0;

			// A preview instance of the target type is created first and moved with the
			// GridObjectPlacer. Cancelling destroys it, and confirming either pays right away
			// (cost 0) or opens the mortgage slider, whose cancel also destroys it.
			var previewBuilding = Singleton<BuildingManager>.Instance.Get_NewBuilding(dataEntry.typeID, dataEntry.buildTime, dataEntry.typeID);

			Singleton<GridObjectPlacer>.Instance.Do_MoveGridObject(previewBuilding,
			on_Cancel,
			delegate
			{
				if (costs == 0)
				{
					on_MortgageSliderSelected(0);
					return;
				}

				var win = Singleton<WindowManager>.Instance.Do_AddWindow<Window_MortgageSlider>(false);
				win.Do_SetWindow(costs, on_MortgageSliderSelected, on_Cancel);
			});

			//#######################

			void on_Cancel()
			{
				Singleton<BuildingManager>.Instance.Do_DestroyInstance(previewBuilding);
				onCancel?.Invoke();
			}

			void on_MortgageSliderSelected(int mortgageAmount)
			{
				Singleton<FinanceManager>.Instance.Do_PayWithMortgage(mortgageAmount, FinancialHistoryType.Exp_Construction);
				// Whatever the mortgage does not cover is subtracted from cash. Example: costs
				// 1200 with a 500 mortgage subtracts 700.
				Singleton<FinanceManager>.Instance.Do_SubtractMoney(costs - mortgageAmount, FinancialHistoryType.Exp_Construction);

				Instance_Building buildingInstance;

				// A build time of -1 keeps the preview as the final building. Any other value
				// swaps it for an "under_construction" building at the same grid position and
				// rotation, carrying the build time and target type id.
				if (dataEntry.buildTime == -1)
					buildingInstance = previewBuilding;

				else
				{
					var prevPosition = previewBuilding.Movement.Get_Position();
					var prevRotation = previewBuilding.Movement.Get_Rotation();

					Singleton<BuildingManager>.Instance.Do_DestroyInstance(previewBuilding);

					buildingInstance = Singleton<BuildingManager>.Instance.Get_NewBuilding("under_construction", dataEntry.buildTime, dataEntry.typeID);
					buildingInstance.Movement.Do_SetGridPosition(prevPosition);
					buildingInstance.Movement.Do_SetRotation(prevRotation);
				}

				Singleton<SoundEffects>.Instance.Do_PlaySFX(SoundEffects.Type.Build);
				Analytics.Do_LogNewBuilding(dataEntry.typeID);

				// A flag keyed by type id is saved for the building, and then the instance runs
				// its placement hook and spawn animation before the caller's onPlace receives it.
				Singleton<LogicManager>.Instance.Do_SaveFlag(dataEntry.typeID, true);
				buildingInstance.On_Placed();

				buildingInstance.Do_SpawnAnimation();

				onPlace?.Invoke(buildingInstance);
			}
		}

		public static void Do_Upgrade(BuildingDataEntry dataEntry, bool isFree = false)
		{
			// Starts the selector limited to dataEntry.upgradeFrom. The chosen building goes to
			// the overload below, which handles payment.
			Singleton<UpgradeSelector>.Instance.Do_StartSelector(
				building => Do_Upgrade(dataEntry, building, isFree),
				null,
				dataEntry.upgradeFrom);
		}

		public static void Do_Upgrade(BuildingDataEntry dataEntry, Instance_Building building, bool isFree = false)
		{
			int costs = Get_ConstructionCost(BuildingDatabase.Get_BuildCost(dataEntry.typeID));

			if (isFree) costs = 0;

			// Works like Do_Build but without placement. The mortgage slider gets no cancel
			// callback here, and a cost of 0 pays immediately.
			if (costs == 0)
			{
				on_MortgageSliderSelected(0);
				return;
			}

			var win = Singleton<WindowManager>.Instance.Do_AddWindow<Window_MortgageSlider>(false);
			win.Do_SetWindow(costs, on_MortgageSliderSelected);

			//#####################

			void on_MortgageSliderSelected(int mortgageAmount)
			{
				Singleton<FinanceManager>.Instance.Do_PayWithMortgage(mortgageAmount, FinancialHistoryType.Exp_Construction);
				Singleton<FinanceManager>.Instance.Do_SubtractMoney(costs - mortgageAmount, FinancialHistoryType.Exp_Construction);

				Singleton<SoundEffects>.Instance.Do_PlaySFX(SoundEffects.Type.Build);
				Analytics.Do_LogUpgradeBuilding(dataEntry.upgradeFrom, dataEntry.typeID);

				// Cash and mortgage are settled before the building starts upgrading to the new
				// type id over buildTime.
				building.Do_StartUpgrading(dataEntry.buildTime, dataEntry.typeID);
				Singleton<LogicManager>.Instance.Do_SaveFlag(dataEntry.typeID, true);
			}
		}

		private void on_TileButton()
		{
			// Closes the shed and then hands input to the tile placer.
			do_Close();

			Singleton<GridTilePlacer>.Instance.Do_StartPlacing();
		}
	}
}
