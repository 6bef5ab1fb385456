using System;
using System.Linq;
using Backend;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>The world jobs played from the Player: building from the shed, upgrades, moving, tiles, grass, land, storage, decorations, gate and walls.</summary>
	public class WorldTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public WorldTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		/// <summary>A day played to its end leaves lotte's save online, and the next start would continue it: each test starts a new game.</summary>
		public void Dispose()
		{
			UnityHost.Reset();
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			lock (store) store.Find("User", "6f1c2a4e-1b7d-4c1e-9a3b-0a1e5c7d9b01")?.Fields.RemoveAll(f => string.Equals(f.Key, "Save", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The unlocks a player buys with talent points (Window_Unlocks) before these buildings show in the shed.</summary>
		static void Unlock(params UnlockType[] unlocks)
		{
			foreach (UnlockType unlock in unlocks) Singleton<UnlockManager>.Instance.Do_AddUnlock(unlock);
		}

		/// <summary>Opens the shed's window and picks a building in its listing (the listings stand in the shed's order, after its other buttons).</summary>
		static void OpenShedAndPick(string typeID)
		{
			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			int listing = BuildingDatabase.Get_ViewableEntries(0).ToList().FindIndex(e => e.typeID == typeID);
			Type("press " + (2 + listing));                          // 0: buildButton, 1: closeButton, then the listings
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(120);
		}

		/// <summary>Pans the camera so that the corner of the building being placed comes to that cell, dragging again while it is not there yet.</summary>
		static void MoveTo(string typeID, int x, int z)
		{
			for (int i = 0; i < 5 && Buildings(typeID).Last().Movement.Get_Position() != new Vector2Int(x, z); i++)
			{
				Vector2Int at = Buildings(typeID).Last().Movement.Get_Position();
				Type($"drag {x} {z} {at.x} {at.y}");
				UnityHost.RunFrames(30);
			}
			Assert.Equal(new Vector2Int(x, z), Buildings(typeID).Last().Movement.Get_Position());
		}

		/// <summary>Runs the day to its end and starts the next one.</summary>
		static void NextDay()
		{
			UnityHost.FrameDeltaTime = 0.1f;
			GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => today == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 3000));
		}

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
			Type("press acceptButton");                              // all on a mortgage, but none is open
			UnityHost.RunFrames(10);
			Assert.NotNull(Shown<Window_MortgageSlider>());          // refused: the window stays
			Assert.Equal(money, Singleton<FinanceManager>.Instance.Money);
			Type("press cancelButton");
			UnityHost.RunFrames(30);
			Assert.Empty(Buildings("stable_big_0"));

			OpenShedAndPick("storage_0");
			Instance_Building shed = Buildings("shed_0").Single();
			MoveTo("storage_0", shed.Movement.Get_Position().x + 1, shed.Movement.Get_Position().y + 1);   // on the shed
			Type("press placeButton");
			UnityHost.RunFrames(10);
			Assert.Null(Shown<Window_MortgageSlider>());             // refused: the cell is taken
			Assert.True(Singleton<GridObjectPlacer>.Instance.isActiveAndEnabled);
			MoveTo("storage_0", 4, 6);
			Type("press rotateButton");
			Type("press placeButton");
			UnityHost.RunFrames(10);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			Instance_Building site = Buildings("under_construction").Single();
			Assert.Equal(new Vector2Int(4, 6), site.Movement.Get_Position());
			Assert.Equal(1, site.Movement.Get_Rotation());
			Assert.Equal(money - 10000, Singleton<FinanceManager>.Instance.Money);

			NextDay();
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
			Assert.Equal(2, shed.BuildTimeLeft);                     // shed_1 takes two days
			NextDay();
			Assert.Single(Buildings("shed_0"));
			NextDay();                                               // the upgrade runs at the start of the day and ends
			Assert.Single(Buildings("shed_1"));
			Assert.Empty(Buildings("shed_0"));
			Assert.Equal(-1, Buildings("shed_1").Single().BuildTimeLeft);

			Type("touch shed_1");                                    // the shed's own listing of an upgrade picks the building on the grid
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Type("press " + (2 + BuildingDatabase.Get_ViewableEntries(1).ToList().FindIndex(e => e.typeID == "stable_small_1")));
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(30);
			Assert.True(Singleton<UpgradeSelector>.Instance.isActiveAndEnabled);
			Type("touch stable_small_0");
			UnityHost.RunFrames(60);
			Type("set slider 0");
			Type("press acceptButton");
			UnityHost.RunFrames(30);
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
			Assert.Equal(-1, tree.BuildTimeLeft);

			Type("hold board 1.5");                                  // a held building moves
			UnityHost.RunFrames(60);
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
			Assert.True(board.Get_Color(out Color color));
			Assert.Equal(Color.red, color);

			Type("touch deco_tree_pine_small");
			UnityHost.RunFrames(60);
			Type("press destroyButton");
			UnityHost.RunFrames(60);
			Type("press yesButton");
			UnityHost.RunFrames(30);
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
			Assert.NotEqual(first, WallState.state);
			Type("press button");
			UnityHost.RunFrames(10);
			Assert.Equal(first, WallState.state);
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
			var light = (GameObject)typeof(Instance_Decoration_Lamp).GetField("light", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(lamp);
			UnityHost.FrameDeltaTime = 0.1f;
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
			int money = Singleton<FinanceManager>.Instance.Money;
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
			Assert.Equal(money - 20, Singleton<FinanceManager>.Instance.Money);

			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Type("press tileButton");
			UnityHost.RunFrames(60);
			Type("press tile_0");                                    // the eraser
			UnityHost.RunFrames(10);
			Type("touch 6 6");
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(30);
			Assert.Equal(new Vector3Int(7, 6, 1), Singleton<TileManager>.Instance.Get_Tiles().Single());
			Assert.Equal(money - 25, Singleton<FinanceManager>.Instance.Money);
		}
	}
}
