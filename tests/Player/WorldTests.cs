/*
 * These tests play the yard's building jobs through the Player's console, each starting from a
 * fresh game because Dispose removes the save that a finished day uploads. Helpers stand in for a
 * player's steps: Unlock grants unlocks directly, OpenShedAndPick opens the shed and chooses a
 * listing, MoveTo drags the placement to a cell, and NextDay runs a day to its end and continues
 * into the next. Saved adds a building straight from save data, for states a fresh game cannot
 * reach in one test, and Text reads a named label. Checks read the game's singletons after the
 * console steps, and they fetch those singletons again after a day's scene reload.
 */
using System;
using System.Linq;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>The world jobs played from the Player: building from the shed, upgrades, moving, tiles, grass, land, storage, decorations, gate and walls.</summary>
	public class WorldTests : PlayedGameTests
	{
		public WorldTests(BackendFixture backend) : base(backend) { }

		/// <summary>A day played to its end leaves lotte's save online, and the next start would continue it: each test starts a new game.</summary>
		public override void Dispose()
		{
			// The base cleanup runs first, and the save is removed after it.
			base.Dispose();
			RemoveTheSave();
		}

		/// <summary>The unlocks a player buys with talent points (Window_Unlocks) before these buildings show in the shed.</summary>
		static void Unlock(params UnlockType[] unlocks)
		{
			// Adds each unlock to UnlockManager directly, without spending talent points.
			foreach (UnlockType unlock in unlocks) Singleton<UnlockManager>.Instance.Do_AddUnlock(unlock);
		}

		/// <summary>Opens the shed's window and picks a building in its listing (the listings stand in the shed's order, after its other buttons).</summary>
		static void OpenShedAndPick(string typeID)
		{
			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			// The listing index comes from shed level 0's viewable entries; the upgraded shed
			// further down reads level 1's.
			int listing = BuildingDatabase.Get_ViewableEntries(0).ToList().FindIndex(e => e.typeID == typeID);
			// The two fixed buttons come before the listings, so the first listing is "press 2". A
			// type missing from the listing gives a FindIndex of -1, which makes this "press 1".
			Type("press " + (2 + listing));                          // 0: buildButton, 1: closeButton, then the listings
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(120);
		}

		/// <summary>Pans the camera so that the corner of the building being placed comes to that cell, dragging again while it is not there yet.</summary>
		static void MoveTo(string typeID, int x, int z)
		{
			// Tries up to five drags and stops as soon as the newest placement of that type stands
			// on the cell. The assert after the loop fails if five drags were not enough.
			for (int i = 0; i < 5 && Buildings(typeID).Last().Movement.Get_Position() != new Vector2Int(x, z); i++)
			{
				Vector2Int at = Buildings(typeID).Last().Movement.Get_Position();
				// The drag is given the wanted cell first, then the cell the building is on now.
				Type($"drag {x} {z} {at.x} {at.y}");
				UnityHost.RunFrames(30);
			}
			Assert.Equal(new Vector2Int(x, z), Buildings(typeID).Last().Movement.Get_Position());
		}

		/// <summary>Runs the day to its end and starts the next one.</summary>
		static void NextDay()
		{
			// At 0.1 per frame, the day runs to its end within the 20000-frame cap.
			UnityHost.FrameDeltaTime = 0.1f;
			// When the scene reloads at the day's end, the kept manager compares equal to null.
			GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => today == null, 20000));
			// The 120 frames let the new day's start screen appear before its continue button is
			// pressed.
			UnityHost.RunFrames(120);
			Type("press continueButton");
			// The new day is ready once input leaves its DISABLED phase.
			Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 3000));
		}

		/// <summary>
		/// Returns a snapshot array, so the result does not change as buildings are added later.
		/// </summary>
		static Instance_Building[] Buildings(string typeID) => Singleton<BuildingManager>.Instance.Get_Instances().Where(b => b.TypeID == typeID).ToArray();

		[Fact]
		public void BuildFromTheShed_RefusesTakenCellsAndTooLittleMoney_StandsUnderConstructionThenIsBuilt_StorageTakesHayOrStraw()
		{
			Start(backend.Url);
			Unlock(UnlockType.Buildings_Storage, UnlockType.Buildings_StableBig);
			int money = Singleton<FinanceManager>.Instance.Money;

			OpenShedAndPick("stable_big_0");                        // 200 000
			MoveTo("stable_big_0", 4, 6);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			// The mortgage window stays open and neither the money nor the buildings change.
			Type("press acceptButton");                              // all on a mortgage, but none is open
			UnityHost.RunFrames(10);
			Assert.NotNull(Shown<Window_MortgageSlider>());          // refused: the window stays
			Assert.Equal(money, Singleton<FinanceManager>.Instance.Money);
			Type("press cancelButton");
			UnityHost.RunFrames(30);
			Assert.Empty(Buildings("stable_big_0"));

			OpenShedAndPick("storage_0");
			Instance_Building shed = Buildings("shed_0").Single();
			// The cell diagonally inside the shed is taken, so placing is refused without opening
			// the payment window and the placer stays active.
			MoveTo("storage_0", shed.Movement.Get_Position().x + 1, shed.Movement.Get_Position().y + 1);   // on the shed
			Type("press placeButton");
			UnityHost.RunFrames(10);
			Assert.Null(Shown<Window_MortgageSlider>());             // refused: the cell is taken
			Assert.True(Singleton<GridObjectPlacer>.Instance.isActiveAndEnabled);
			MoveTo("storage_0", 4, 6);
			// One rotate press gives the rotation of 1 checked below.
			Type("press rotateButton");
			Type("press placeButton");
			UnityHost.RunFrames(10);
			// With the slider at 0, the whole price is paid from the money, which the assert below
			// shows as 10000.
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			// Until the next day, the placed building stands as an under_construction site on the
			// chosen cell.
			Instance_Building site = Buildings("under_construction").Single();
			Assert.Equal(new Vector2Int(4, 6), site.Movement.Get_Position());
			Assert.Equal(1, site.Movement.Get_Rotation());
			Assert.Equal(money - 10000, Singleton<FinanceManager>.Instance.Money);

			NextDay();
			// Overnight the site is replaced by the storage itself, on the same cell.
			Assert.Single(Buildings("storage_0"));
			Assert.Empty(Buildings("under_construction"));
			Assert.Equal(new Vector2Int(4, 6), Buildings("storage_0").Single().Movement.Get_Position());

			Type("touch storage_0");                                 // the empty storage asks what it holds
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Type("press yesButton");                                 // hay
			UnityHost.RunFrames(60);
			var storage = (Instance_Storage)Buildings("storage_0").Single();
			// Choosing hay sets the stored type, and the switch button then turns it to straw.
			Assert.Equal(StorageType.Hay, storage.StoredType);
			Type("press switchToStrawButton");
			UnityHost.RunFrames(30);
			Assert.Equal(StorageType.Straw, storage.StoredType);
		}
	
		[Fact]
		public void UpgradeThroughTheChain_FromTheRadialMenuAndTheShedsSelector_EndsTheUpgradeLoop()
		{
			Start(backend.Url);
			Unlock(UnlockType.Buildings_Stage1, UnlockType.Buildings_StableSmall);

			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press upgradeButton");
			UnityHost.RunFrames(60);
			Assert.NotNull(Shown<Window_Upgrade>());
			Type("press buildButton");
			UnityHost.RunFrames(30);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			Instance_Building shed = Buildings("shed_0").Single();
			// The shed still stands as shed_0 with two days left while it upgrades.
			Assert.Equal(2, shed.BuildTimeLeft);                     // shed_1 takes two days
			NextDay();
			Assert.Single(Buildings("shed_0"));
			// After two days shed_1 replaces shed_0, and a BuildTimeLeft of -1 marks a finished
			// building.
			NextDay();                                               // the upgrade runs at the start of the day and ends
			Assert.Single(Buildings("shed_1"));
			Assert.Empty(Buildings("shed_0"));
			Assert.Equal(-1, Buildings("shed_1").Single().BuildTimeLeft);

			Type("touch shed_1");                                    // the shed's own listing of an upgrade picks the building on the grid
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			// Picks stable_small_1 in shed level 1's listing, using the same two-button offset as
			// OpenShedAndPick.
			Type("press " + (2 + BuildingDatabase.Get_ViewableEntries(1).ToList().FindIndex(e => e.typeID == "stable_small_1")));
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(30);
			// Choosing an upgrade turns on the UpgradeSelector, and touching a building on the
			// grid picks it as the one to upgrade.
			Assert.True(Singleton<UpgradeSelector>.Instance.isActiveAndEnabled);
			Type("touch stable_small_0");
			UnityHost.RunFrames(60);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			// The touched stable stays stable_small_0 with two days left on its upgrade.
			Assert.Equal(2, Buildings("stable_small_0").Single().BuildTimeLeft);
		}
	
		[Fact]
		public void MoveRotatePaintAndDestroy_FromTheBuildingsRadialMenu()
		{
			Start(backend.Url);
			Unlock(UnlockType.Decoration_Trees);
			OpenShedAndPick("deco_tree_pine_small");                // built at once
			MoveTo("deco_tree_pine_small", 6, 6);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(60);
			Instance_Building tree = Buildings("deco_tree_pine_small").Single();
			// A BuildTimeLeft of -1 right after paying shows the tree is built at once, with no
			// construction site.
			Assert.Equal(-1, tree.BuildTimeLeft);

			Type("hold board 1.5");                                  // a held building moves
			UnityHost.RunFrames(60);
			// Holding a placed building starts the same placer used for new buildings.
			Assert.True(Singleton<GridObjectPlacer>.Instance.isActiveAndEnabled);
			MoveTo("board", 10, -5);
			Type("press rotateButton");
			Type("press placeButton");
			UnityHost.RunFrames(30);
			Instance_Building board = Buildings("board").Single();
			Assert.Equal(new Vector2Int(10, -5), board.Movement.Get_Position());
			Assert.Equal(1, board.Movement.Get_Rotation());

			Type("touch board");
			UnityHost.RunFrames(60);
			Type("press paintButton");
			UnityHost.RunFrames(30);
			Type("press palette_0");
			Type("press doneButton");
			UnityHost.RunFrames(10);
			// Get_Color reports whether the building has a color, and palette_0 gives red.
			Assert.True(board.Get_Color(out Color color));
			Assert.Equal(Color.red, color);

			Type("touch deco_tree_pine_small");
			UnityHost.RunFrames(60);
			Type("press destroyButton");
			UnityHost.RunFrames(60);
			Type("press yesButton");
			UnityHost.RunFrames(30);
			// Confirming the destroy removes the tree.
			Assert.Empty(Buildings("deco_tree_pine_small"));
		}
	
		[Fact]
		public void RenameTheStableAtTheGate()
		{
			Start(backend.Url);
			Type("touch gate");
			UnityHost.RunFrames(60);
			Assert.NotNull(Shown<Window_Gate>());
			Type("type nameField Manege Zonnehoeve");
			Type("press saveButton");
			UnityHost.RunFrames(30);
			// The name typed at the gate becomes the company name, and saving closes the window.
			Assert.Equal("Manege Zonnehoeve", Singleton<GameManagerBase>.Instance.Get_CompanyName());
			Assert.Null(Shown<Window_Gate>());
		}

		[Fact]
		public void WallStateButton_CyclesTheWallViews()
		{
			Start(backend.Url);
			Type("hold board 1.5");                                  // placing shows the wall button
			UnityHost.RunFrames(60);
			WallState.Value first = WallState.state;
			Type("press button");
			UnityHost.RunFrames(10);
			// Each press changes the wall view, and after two presses it is back to the first.
			Assert.NotEqual(first, WallState.state);
			Type("press button");
			UnityHost.RunFrames(10);
			Assert.Equal(first, WallState.state);
			// Cancels the move that holding the board started.
			Type("press cancelButton");
		}
	
		[Fact]
		public void LampFromTheShed_LightsUpInTheEvening()
		{
			Start(backend.Url);
			Unlock(UnlockType.Decoration_Lights);
			OpenShedAndPick("deco_lamp_wood");                      // built at once
			MoveTo("deco_lamp_wood", 6, 6);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(60);
			var lamp = (Instance_Decoration_Lamp)Buildings("deco_lamp_wood").Single();
			// The lamp's light object is a private field, so it is read through reflection.
			var light = (GameObject)typeof(Instance_Decoration_Lamp).GetField("light", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(lamp);
			UnityHost.FrameDeltaTime = 0.1f;
			// Game time is run fast to noon, when the light is off, and then to 18:00. The extra
			// five frames let the lamp react to the new hour.
			Assert.True(UnityHost.RunUntil(() => Singleton<TimeManager>.Instance.CurrentTime.Hour == 12, 20000));
			Assert.False(light.activeSelf);
			Assert.True(UnityHost.RunUntil(() => Singleton<TimeManager>.Instance.CurrentTime.Hour == 18, 20000));
			UnityHost.RunFrames(5);
			Assert.True(light.activeSelf);
		}
	
		[Fact]
		public void TilesFromTheShed_LaidAndRemoved_TheCostIsCharged()
		{
			Start(backend.Url);
			// Marks the log so only exceptions from laying the tiles are checked.
			int money = Singleton<FinanceManager>.Instance.Money, logFrom = UnityHost.Log.Count;
			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Type("press tileButton");
			UnityHost.RunFrames(60);
			Assert.True(Singleton<GridTilePlacer>.Instance.isActiveAndEnabled);
			Type("touch 6 6");                                       // the path brush is chosen first
			UnityHost.RunFrames(30);
			Type("touch 7 6");
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(30);
			Assert.Equal(2, Singleton<TileManager>.Instance.Get_Tiles().Count());
			// Two tiles cost 20 in total.
			Assert.Equal(money - 20, Singleton<FinanceManager>.Instance.Money);
			Assert.DoesNotContain(UnityHost.Log.Skip(logFrom), l => l.type == LogType.Exception);   // a tile is laid without a building's parts

			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Type("press tileButton");
			UnityHost.RunFrames(60);
			// The eraser is tile_0 in the tile placer's list.
			Type("press tile_0");                                    // the eraser
			UnityHost.RunFrames(10);
			Type("touch 6 6");
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(30);
			// Only the tile laid at 7 6 is left. Erasing costs another 5, for a total of 25.
			Assert.Equal(new Vector3Int(7, 6, 1), Singleton<TileManager>.Instance.Get_Tiles().Single());
			Assert.Equal(money - 25, Singleton<FinanceManager>.Instance.Money);
		}

		[Fact]
		public void GrassGrowsDayByDay_TheLawnmowersRobotMowsIt_AMownCellIsFreeAgain()
		{
			Start(backend.Url);
			GrassManager grass = Singleton<GrassManager>.Instance;
			// A new game starts with some grass, and the count grows after a day.
			int firstDay = grass.GrassCount;
			Assert.True(firstDay > 0);
			NextDay();
			// Fetched again because the day's reload can replace the manager.
			grass = Singleton<GrassManager>.Instance;
			Assert.True(grass.GrassCount > firstDay);

			Unlock(UnlockType.Buildings_Lawnmower);                  // level 4 in Window_Unlocks, or the salesman of day 8
			OpenShedAndPick("lawnmowerbase");                        // built at once
			MoveTo("lawnmowerbase", 6, 6);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(10);
			Assert.Single(Buildings("lawnmowerbase"));
			// The grass cells are recorded before the robot runs, so a cell it mows can be found
			// by comparing with them.
			Vector2Int[] grown = grass.Get_GrassPositions().ToArray();
			UnityHost.FrameDeltaTime = 0.1f;
			// Waits at fast game time until at least one grass cell is gone.
			Assert.True(UnityHost.RunUntil(() => grass.GrassCount < grown.Length, 20000));
			// A cell that was in the recorded grass but is missing now is a mown one.
			Vector2Int mown = grown.Except(grass.Get_GrassPositions()).First();
			// That cell passes the grid's Buildable check again.
			Assert.True(GridMask.Construct().Get_HasRequiredPermission(mown, GridAreaPermission.Buildable));
		}

		[Fact]
		public void StorageWindowShowsItsHayAndBales_ManureStoragesShowTheirFill_TheManuremanTakesTheChosenOnes()
		{
			Start(backend.Url);
			// what the save of a player with a hay storage and two manure storages holds
			var storage = (Instance_Storage)Saved("storage_0", 6, -6, new SaveFileValue(Instance_Storage.storageTypeKey, (int)StorageType.Hay), new SaveFileValue(Instance_Storage.storedAmountKey, 20));
			// Two manure storages of the same type stand on different cells: one is filled to 60,
			// the other to 20.
			var full = (Instance_ManureStorage)Saved("manure_0", -4, 6, new SaveFileValue("storedamount", 60));
			var low = (Instance_ManureStorage)Saved("manure_0", 8, 4, new SaveFileValue("storedamount", 20));
			UnityHost.RunFrames(30);

			Type("touch storage_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Window_Storage window = Shown<Window_Storage>();
			// The window shows the stored 20 against a capacity of 30, with the hay title shown
			// and the straw title hidden.
			Assert.Equal("20 / 30", Text(window, "amountText"));
			Assert.True(window.transform.Find("hayTitle").gameObject.activeSelf);
			Assert.False(window.transform.Find("strawTitle").gameObject.activeSelf);
			// One hay bale is shown per unit stored, so 20 bales appear.
			Assert.Equal(20, storage.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("hayBalePrefab")));   // a bale per unit on the slots
			Type("press closeButton");
			UnityHost.RunFrames(30);

			// Both manure storages share a type name, so this one is touched by its cell.
			Type("touch " + full.Movement.Get_Position().x + " " + full.Movement.Get_Position().y);
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Assert.Equal("60 / 100", Text(Shown<Window_ManureStorage>(), "amountText"));
			Type("press closeButton");
			UnityHost.RunFrames(30);

			Type("touch phone");                                     // the manureman: which storages he empties
			UnityHost.RunFrames(60);
			Type("press manuremanButton");
			// Until a response button appears, continue is pressed every 20th frame to step
			// through the call. The wait gives up after 2000 frames.
			Assert.True(UnityHost.RunUntil(() =>
			{
				if (global::Player.ConsoleInput.Get_Button("response_0") != null) return true;
				if (UnityEngine.Time.frameCount % 20 == 0) Type("press continueButton");
				return false;
			}, 2000));
			Type("press response_0");
			Assert.True(UnityHost.RunUntil(() =>
			{
				if (Shown<Window_ManureStorageSelection>() != null) return true;
				if (UnityEngine.Time.frameCount % 20 == 0) Type("press continueButton");
				return false;
			}, 2000));
			UnityHost.RunFrames(30);
			Window_ManureStorageSelection_Listing[] listings = Shown<Window_ManureStorageSelection>().GetComponentsInChildren<Window_ManureStorageSelection_Listing>();
			// The listings follow the storages in the order they were added. Only the one at 60 of
			// 100 starts selected.
			Assert.Equal(new[] { true, false }, listings.Select(l => l.IsSelected));   // the one half full is chosen
			Assert.Equal(new[] { "60 / 100", "20 / 100" }, listings.Select(l => Text(l, "filledText")));
			// ConsoleInput's private static Buttons getter gives the list that numbered presses
			// index into.
			var shown = (MH_InteractableUI[])typeof(global::Player.ConsoleInput).GetMethod("get_Buttons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
			Type("press " + Array.IndexOf(shown, listings[1].GetComponentInChildren<MH_Button>()));   // the listings' toggles share a name: by their number
			UnityHost.RunFrames(10);
			// Pressing the second listing's toggle selects it as well.
			Assert.Equal(new[] { true, true }, listings.Select(l => l.IsSelected));
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			int tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;
			// After accepting, the low storage is on the manure schedule and a visit is due
			// tomorrow.
			Assert.True(Singleton<ScheduleManager_Manure>.Instance.Get_IsStorageScheduled(low));
			Assert.True(Singleton<ScheduleManager_Manure>.Instance.Get_HasVisitScheduled(tomorrow));
		}

		[Fact]
		public void Decorations_WindmillFromTheShed_ItsWindow_TheFenceOpenAtTheGate_SeasonsChangeTreesAndGround()
		{
			Start(backend.Url);
			Unlock(UnlockType.Buildings_Windmill);
			Env_FenceManager fence = UnityEngine.Object.FindAnyObjectByType<Env_FenceManager>();
			Vector3[] posts = fence.transform.Cast<Transform>().Where(t => t.name.StartsWith("fence_")).Select(t => t.position).ToArray();
			// The fence has 4 × 40 + 4 − 3 = 161 posts: 40 per side plus four corners, less three
			// posts left open.
			Assert.Equal(4 * 40 + 4 - 3, posts.Length);                                                     // around the 40 x 40 yard, three cells open
			// No post stands in the gate's gap, between x 16 and 19 with z below −20.
			Assert.DoesNotContain(posts, p => p.x > 16 && p.x < 19 && p.z < -20);                           // at the gate

			int money = Singleton<FinanceManager>.Instance.Money;
			OpenShedAndPick("windmill");
			MoveTo("windmill", 6, 6);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			// The windmill first stands as a site with three days to build, and 10000 comes off
			// the money.
			Assert.Equal(3, Buildings("under_construction").Single().BuildTimeLeft);
			Assert.Equal(money - 10000, Singleton<FinanceManager>.Instance.Money);

			// what the save of a player with a built windmill and a tree holds, on the last day of the first month
			Saved("windmill", -14, 10);
			Saved("deco_tree_pine_small", 12, 10);
			UnityHost.RunFrames(30);
			// The touch at −12 12 lands on the saved windmill at −14 10.
			Type("touch -12 12");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Assert.Equal("€440", Text(Shown<Window_Windmill>(), "revenueText"));                         // the power it gives less its insurance, over the four days
			Type("press closeButton");
			Assert.Equal(0, Singleton<EnvironmentManager>.Instance.season);
			// The private currentDay is set to the month's last day, so the next day starts the
			// second month.
			var day = (SavableInt)typeof(TimeManager).GetField("currentDay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Singleton<TimeManager>.Instance);
			day.value = GameDate.daysInMonth - 1;

			NextDay();                                                                                      // the second month: the second season
			Assert.Equal(1, Singleton<EnvironmentManager>.Instance.season);
			Renderer tree = (Renderer)typeof(Instance_Decoration_Tree).GetField("treeRenderer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Buildings("deco_tree_pine_small").Single());
			// The tree's base map scale stays 1 by 1 while its x offset moves to 0.25 for the new
			// season.
			Assert.Equal(new Vector4(1, 1, 0.25f, 0), tree.material.GetVector("_BaseMap_ST"));
			// Each environment tree shows only its season_1 child.
			Assert.All(UnityEngine.Object.FindObjectsByType<Env_Tree_Instance>(FindObjectsSortMode.None), t => Assert.Equal(new[] { "season_1" }, t.transform.Cast<Transform>().Where(v => v.gameObject.activeSelf).Select(v => v.name)));
			// The ground plane switches to the plane_1_1 material.
			Assert.Equal("plane_1_1", UnityEngine.Object.FindAnyObjectByType<Env_Plane>().GetComponent<Renderer>().sharedMaterial.name);
		}

		[Fact]
		public void ViewToggler_TheBrowsersTabsShowOnePageEach()
		{
			Start(backend.Url);
			Type("touch computer");                                  // the toggler's one holder: the computer's browser
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openBrowser");
			UnityHost.RunFrames(30);
			Window_ViewToggler toggler = Shown<Window_ViewToggler>();
			// Lists the names of the active pages, so each tab is checked to show its page alone.
			string[] Pages() => toggler.transform.Cast<Transform>().Where(t => t.name.StartsWith("page_") && t.gameObject.activeSelf).Select(t => t.name).ToArray();
			Assert.Equal(new[] { "page_0" }, Pages());
			Type("press tab_4");
			UnityHost.RunFrames(10);
			Assert.Equal(new[] { "page_4" }, Pages());
			Type("press tab_1");
			UnityHost.RunFrames(10);
			Assert.Equal(new[] { "page_1" }, Pages());
		}

		/// <summary>
		/// Adds a building from a save record with a new id, finished (buildtime −1), an empty
		/// buildtype, rotation 0 and the given cell. Extra values are appended after the fixed
		/// ones.
		/// </summary>
		static Instance_Building Saved(string type, int x, int y, params SaveFileValue[] values) => Singleton<BuildingManager>.Instance.Get_NewBuilding(new SaveFileData("building", new[] { new SaveFileValue("id", SingletonCreator<IDGenerator>.Instance.Get_NewID()),
			new SaveFileValue("type", type), new SaveFileValue("buildtime", -1), new SaveFileValue("buildtype", ""), new SaveFileValue("x", x), new SaveFileValue("y", y), new SaveFileValue("r", 0) }.Concat(values).ToArray()));

		/// <summary>
		/// Includes inactive children and returns the text of the first label with that name.
		/// </summary>
		static string Text(Component window, string name) => window.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == name).text;
	}
}
