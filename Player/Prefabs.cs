using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SELTAVEL;
using SELTAVEL.PortfolioApp;
using MH_Button = MiriNor.MH_Button;
using TouchableEvents = MiriNor.TouchableEvents;
using Touchable = MiriNor.Touchable;
using MH_ButtonColored = MiriNor.MH_ButtonColored;
using UnityEditor.Events;
using UnityEngine;

namespace Player
{
	/// <summary>What the scenes' prefab arrays and assets hold, built in code with the parts their code uses.</summary>
	public static class Prefabs
	{
		/// <summary>The save a new game starts from (NewGame/newSaveFile.json beside the program).</summary>
		public static EditorSaveFile NewSaveFile()
		{
			EditorSaveFile template = ScriptableObject.CreateInstance<EditorSaveFile>();
			template.name = "NewSaveFile";
			// FromJsonOverwrite fills an existing ScriptableObject, which JsonUtility cannot
			// create itself. Fields missing from the file keep their defaults, and a missing file
			// throws.
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "NewGame", "newSaveFile.json")), template);
			return template;
		}

		/// <summary>The character models by key: customers and staff (male_N, female_N), the fixed characters, the dog and the lawnmowers.</summary>
		public static CharacterModel[] Characters()
		{
			var models = new List<CharacterModel>();
			// With 19 variants, this gives 38 keys, male_0 to male_18 and female_0 to female_18.
			// Together with the fixed characters, the dog and the mowers, that makes 51 models.
			for (int variant = 0; variant < 19; variant++)
			{
				models.Add(model<CharacterModel_Human>("male_" + variant));
				models.Add(model<CharacterModel_Human>("female_" + variant));
			}
			foreach (string key in new[] { "boss", "doctor", "hoofsmith", "accountant", "salesman", "postman", "reporter", "santa", "skeleton" })
				models.Add(model<CharacterModel_Human>(key));
			models.Add(model<CharacterModel_Human_Old>("grandma"));
			models.Add(model<CharacterModel_Dog>("dog"));
			models.Add(model<CharacterModel_Lawnmower>("lawnmower"));
			models.Add(Scenes.Set(model<CharacterModel_Lawnmower>("lawnmowerpro"), "isProLawnmower", true));
			return models.ToArray();
		}

		static T model<T>(string key) where T : CharacterModel
		{
			GameObject prefab = UnityHost.CreatePrefab(key, typeof(T));
			TouchableEvents touchable = Touch(prefab.transform, new Vector3(1, 2, 1));
			Scenes.Set(prefab.GetComponent<T>(), "touchableEvents", touchable);
			Scenes.Set(prefab.GetComponent<T>(), "colliderObject", touchable.GetComponent<ColliderObject>());
			return Scenes.Set(prefab.GetComponent<T>(), "prefabKey", key);
		}

		/// <summary>A prefab per building type of the BuildingDatabase, prefabKey its typeID, with the grid size of its entry and the parts its Instance class uses:
		/// a stable's boxes in two rows (each with the trigger a placed horse finds and its money bag), a storage's bale slots (a bale per unit), a paddock's area with its anchors, a field's ride anchors, a manure storage's layers, a lawnmower base's spawn point and the cell its robot starts from.</summary>
		public static Instance_Building[] Buildings()
		{
			return BuildingDatabase.Get_AllEntries().Select(building).ToArray();
		}

		static Instance_Building building(BuildingDataEntry entry)
		{
			string id = entry.typeID;
			// The first matching arm wins, so exact ids come before prefixes and the deco_tree and
			// deco_lamp arms come before deco_. The "lawnmower" prefix also takes lawnmowerpro.
			// Any id that matches no arm becomes a board.
			Type type = id switch
			{
				"house" => typeof(Instance_House),
				"mailbox" => typeof(Instance_Mailbox),
				"doghouse" => typeof(Instance_Doghouse),
				"windmill" => typeof(Instance_Decoration_Windmill),
				"under_construction" => typeof(Instance_UnderConstruction),
				_ when id.StartsWith("shed_") => typeof(Instance_Shed),
				_ when id.StartsWith("storage_") => typeof(Instance_Storage),
				_ when id.StartsWith("manure_") => typeof(Instance_ManureStorage),
				_ when id.StartsWith("stable_") => typeof(Instance_Stable),
				_ when id.StartsWith("paddock_") => typeof(Instance_Paddock),
				_ when id.StartsWith("field_") => typeof(Instance_Field),
				_ when id.StartsWith("lawnmower") => typeof(Instance_LawnmowerBase),
				_ when id.StartsWith("deco_tree") => typeof(Instance_Decoration_Tree),
				_ when id.StartsWith("deco_lamp") => typeof(Instance_Decoration_Lamp),
				_ when id.StartsWith("deco_") => typeof(Instance_Decoration),
				_ => typeof(Instance_Board),
			};
			var instance = (Instance_Building)gridObject(id, type, entry.size);
			GameObject prefab = instance.gameObject;
			Transform middlePoint = instance.Movement.Get_MiddlePoint();
			// The entrance lies half the depth plus half a cell toward −z from the middle point.
			// For a depth of 4, that is z = −2.5, just outside the footprint.
			Scenes.Set(instance, "entrancePoints", new[] { child<Transform>(middlePoint.gameObject, "entrance", new Vector3(0, 0, -entry.size.y * 0.5f - 0.5f)) });
			// An under-construction building lays out its area under the middle point.
			if (instance is Instance_UnderConstruction)
				Scenes.Set(instance, "areaParent", middlePoint);
			var colorMaterial = new InstancedSharedMaterial();
			Scenes.Set(colorMaterial, "renderers", new Renderer[] { child<MeshRenderer>(middlePoint.gameObject, "walls", Vector3.zero) });
			Scenes.Set(colorMaterial, "originalMaterial", new Material(Shader.Find("Standard")) { color = Color.white });
			Scenes.Set(instance.GridBuilding, "colorMaterials", new[] { colorMaterial });
			Scenes.Set(instance.GridBuilding, "defaultColor", Color.white);
			if (instance is Instance_House house)
			{
				// The computer stands at a quarter of the width and the radio at three quarters,
				// both on the middle line, one on each side of the middle point.
				ComputerInstance computer = child<ComputerInstance>(prefab, "computer", new Vector3(entry.size.x * 0.25f, 1, entry.size.y * 0.5f));
				// The touch part listens for the computer, so a tap on its box reaches it.
				Scenes.Set(Touch(computer.transform, new Vector3(1, 0.5f, 1)), "listeningFor", new Touchable[] { computer });
				Scenes.Set(house, "computer", Scenes.Set(computer, "building", house));
				Instance_Phone phone = child<Instance_Phone>(prefab, "phone", new Vector3(1, 1, 1));
				Scenes.Set(Touch(phone.transform, Vector3.one), "listeningFor", new MiriNor.Touchable[] { phone });
				RadioInstance radio = child<RadioInstance>(prefab, "radio", new Vector3(entry.size.x * 0.75f, 1, entry.size.y * 0.5f));
				Scenes.Set(Touch(radio.transform, Vector3.one * 0.5f), "listeningFor", new MiriNor.Touchable[] { radio });
				Scenes.Set(radio, "animateTransform", child<Transform>(radio.gameObject, "model", Vector3.zero));
			}
			Scenes.Set(instance, "prefabKey", id);
			Scenes.Set(instance, "usePerimeterEntrancePoints", true);
			if (instance is Instance_Stable stable)
			{
				// The count is always even (4 or 8, plus 2 per stage), so the boxes fill two rows
				// evenly. For example, stable_big at stage 1 has 8 + 2 = 10 boxes in 5 columns.
				int count = (id.StartsWith("stable_big") ? 8 : 4) + 2 * entry.stage;
				float width = entry.size.x / (count / 2f), depth = entry.size.y / 2f;
				Scenes.Set(stable, "horseAreas", Enumerable.Range(0, count).Select(i =>
				{
					// Box i sits in column i / 2 and row i % 2. For a size of (10, 6) with 4
					// boxes, each box is 5 by 3, and box 3 stands at (7.5, 0, 4.5).
					HorseArea_Stable box = child<HorseArea_Stable>(prefab, "box_" + i, new Vector3((i / 2 + 0.5f) * width, 0, (i % 2 + 0.5f) * depth));
					Scenes.Set(box, "stable", stable);
					Scenes.Set(box, "horseAnchor", box.transform);
					horseArea(box, new Vector3(width, 2, depth));
					MoneyBag bag = child<MoneyBag>(box.gameObject, "moneyBag", Vector3.up * 3);
					Scenes.Set(bag, "touchableEvents", Touch(bag.transform, Vector3.one * 0.5f));
					Scenes.Set(box, "moneyBag", bag);
					return box;
				}).ToArray());
			}
			if (instance is Instance_Storage storage)
			{
				// StorageLayer must stay a non-public nested type with a public field named
				// anchors. Otherwise GetNestedType or GetField returns null and this throws.
				Type layerType = typeof(Instance_Storage).GetNestedType("StorageLayer", System.Reflection.BindingFlags.NonPublic);
				Array layers = Array.CreateInstance(layerType, 3);
				for (int l = 0; l < layers.Length; l++)
				{
					object layer = Activator.CreateInstance(layerType);
					// Each layer gets 10 anchors in rows of 4 (x = i % 4, z = i / 4), so its last
					// row holds only bales 8 and 9. The layer index l sets the height, giving 30
					// bale slots in all.
					layerType.GetField("anchors").SetValue(layer, Enumerable.Range(0, 10).Select(i => child<Transform>(prefab, $"bale_{l}_{i}", new Vector3(i % 4, l, i / 4))).ToArray());
					layers.SetValue(layer, l);
				}
				Scenes.Set(storage, "storageLayers", layers);
				// With one unit per fill object, each stored unit shows one bale, up to the 30
				// slots.
				Scenes.Set(storage, "unitsPerFillObject", 1f);
			}
			if (instance is Instance_Paddock paddock)
			{
				HorseArea_Outside area = child<HorseArea_Outside>(prefab, "horseArea", new Vector3(entry.size.x * 0.5f, 0, entry.size.y * 0.5f));
				horseArea(area, new Vector3(entry.size.x, 2, entry.size.y));
				// The four anchors sit a quarter of the size from the area's centre on each axis.
				// For a size of (8, 8), they are at (±2, 0, ±2).
				Transform[] anchors = Enumerable.Range(0, 4).Select(i => child<Transform>(area.gameObject, "anchor_" + i, new Vector3((i % 2 - 0.5f) * entry.size.x * 0.5f, 0, (i / 2 - 0.5f) * entry.size.y * 0.5f))).ToArray();
				Scenes.Set(area, "placePositions", anchors);
				// The horse limit follows the anchor count, so adding anchors raises it.
				Scenes.Set(area, "maxHorseCount", anchors.Length);
				Scenes.Set(paddock, "horseArea", area);
			}
			if (instance is Instance_Field field)
				Scenes.Set(Scenes.Set(field, "horseAnchors", Enumerable.Range(0, RideBlock.ridersPerBlock).Select(i => child<Transform>(prefab, "ride_" + i, new Vector3(i, 0, 0))).ToArray()), "costsColorRanges", new Vector3Int(45, 60, 75));
			if (instance is Instance_ManureStorage manure)
				Scenes.Set(manure, "manureLayers", Enumerable.Range(0, 3).Select(i => child<Transform>(prefab, "manure_" + i, new Vector3(0, i, 0)).gameObject).ToArray());
			if (instance is Instance_LawnmowerBase mowerBase)
			{
				Scenes.Set(mowerBase, "spawnPoint", child<Transform>(middlePoint.gameObject, "spawnPoint", Vector3.zero));
				// The start point is one unit toward −z from the middle point, the same side as
				// the entrance.
				Scenes.Set(mowerBase, "startPoint", child<Transform>(middlePoint.gameObject, "startPoint", new Vector3(0, 0, -1)));
				// Only the exact id lawnmowerpro gives the pro mower. The other lawnmower ids give
				// the plain one.
				Scenes.Set(mowerBase, "givesProLawnmower", id == "lawnmowerpro");
			}
			if (instance is Instance_Stable rented)
				Scenes.Set(rented, "rentColorRanges", new Vector3Int(25, 35, 45));
			return instance;
		}

		/// <summary>A grid object prefab with its movement (grid size), input and building parts pointing at each other; a tap lands on a
		/// box over its cells, under the middle point so that it turns with it.</summary>
		static GridObject gridObject(string name, Type type, Vector2Int size)
		{
			GameObject prefab = UnityHost.CreatePrefab(name, type, typeof(GridObjectMovement), typeof(GridBuilding), typeof(GridObjectInput));
			var instance = (GridObject)prefab.GetComponent(type);
			GridObjectMovement movement = prefab.GetComponent<GridObjectMovement>();
			GridBuilding gridBuilding = prefab.GetComponent<GridBuilding>();
			GridObjectInput input = prefab.GetComponent<GridObjectInput>();
			Transform middlePoint = child<Transform>(prefab, "middlePoint", new Vector3(size.x * 0.5f, 0, size.y * 0.5f));
			TouchableEvents touchable = Touch(middlePoint, new Vector3(size.x, 1, size.y));
			Scenes.Set(input, "touchableEvents", new[] { touchable });
			Scenes.Set(input, "middlePoint", middlePoint);
			Scenes.Set(instance, "input", input);
			Scenes.Set(instance, "touchableEvents", new[] { touchable });
			Scenes.Set(instance, "colliderObjects", new[] { touchable.GetComponent<ColliderObject>() });
			Scenes.Set(movement, "middlePoint", middlePoint);
			Scenes.Set(movement, "size", size);
			// Grass leaves the cells under it buildable, while every other grid object blocks all
			// use of its cells.
			Scenes.Set(movement, "gridAreaTransforms", new[] { area(middlePoint, size, type == typeof(OvergrownGrass) ? GridAreaPermission.Buildable : GridAreaPermission.BlockAll) });
			Scenes.Set(movement, "gridBuilding", gridBuilding);
			Scenes.Set(gridBuilding, "gridObject", instance);
			Scenes.Set(instance, "movement", movement);
			return Scenes.Set(instance, "gridBuilding", gridBuilding);
		}

		/// <summary>The footprint over a grid object's cells, under its middle point so that it turns with it: placed on buildable cells, blocking them as given.</summary>
		static GridAreaTransform area(Transform middlePoint, Vector2Int size, GridAreaPermission blocking)
		{
			GridAreaTransform area = child<GridAreaTransform>(middlePoint.gameObject, "area", Vector3.zero);
			Scenes.Set(area, "pointA", child<Transform>(area.gameObject, "pointA", new Vector3(-size.x * 0.5f, 0, -size.y * 0.5f)));
			Scenes.Set(area, "pointB", child<Transform>(area.gameObject, "pointB", new Vector3(size.x * 0.5f, 0, size.y * 0.5f)));
			area.Do_SetPermissions(GridAreaPermission.Buildable, blocking);
			return area;
		}

		/// <summary>The trigger a horse area is found by when a horse is placed over it (on the Ignore Raycast layer, so taps go through it).</summary>
		static void horseArea(HorseArea area, Vector3 size)
		{
			BoxCollider trigger = area.gameObject.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = size;
			// Layer 2 is Unity's Ignore Raycast layer.
			area.gameObject.layer = 2;
			Scenes.Set(area, "collider", trigger);
		}

		/// <summary>A path tile: its grid position, renderer and the looks of each tile variant (0 is no tile) and season.</summary>
		public static Tile_Instance Tile()
		{
			GameObject prefab = UnityHost.CreatePrefab("tile", typeof(Tile_Instance), typeof(GridObjectMovement), typeof(MeshRenderer));
			Tile_Instance tile = prefab.GetComponent<Tile_Instance>();
			UnityHost.LeaveEmpty(prefab.GetComponent<GridObjectMovement>(), "gridBuilding");   // a tile is no building: its movement turns none (gridBuilding?.)
			Scenes.Set(tile, "gridObject", prefab.GetComponent<GridObjectMovement>());
			Scenes.Set(tile, "renderer", prefab.GetComponent<MeshRenderer>());
			Scenes.Set(tile, "textures", Textures(4));
			Scenes.Set(tile, "tileColors", new[] { Color.clear, Color.gray, Color.yellow, Color.white });
			return Scenes.Set(tile, "grassColors", new[] { Color.green, Color.green, Color.yellow, Color.white });
		}

		/// <summary>The overgrown grass patch the grass manager spreads over free tiles.</summary>
		public static OvergrownGrass Grass() => (OvergrownGrass)gridObject("grass", typeof(OvergrownGrass), Vector2Int.one);

		/// <summary>The part a tap lands on: a box collider standing on the parent's point, the TouchableEvents its ITouchable parts listen to,
		/// and the ColliderObject that switches it off.</summary>
		internal static TouchableEvents Touch(Transform parent, Vector3 size)
		{
			var go = new GameObject("touch");
			go.transform.SetParent(parent, false);
			go.AddComponent<ColliderObject>();
			BoxCollider box = go.AddComponent<BoxCollider>();
			// The box is raised by half its height so that it stands on the parent's point. A size
			// of (1, 2, 1) spans y from 0 to 2.
			box.center = new Vector3(0, size.y * 0.5f, 0);
			box.size = size;
			return go.AddComponent<TouchableEvents>();
		}

		static T child<T>(GameObject parent, string name, Vector3 position) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = position;
			// A new GameObject already has a Transform. Adding a second one would fail, so the
			// existing component is returned when T is Transform.
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>The horses by variant (horse_0 is the unicorn), with the riding gear their care and rides switch, and the emoji and care parts pointing back at the horse.</summary>
		public static Instance_Horse[] Horses()
		{
			// There are horseVariants + 1 prefabs, horse_0 to horse_N. The board listing at 466
			// makes one avatar for each of these.
			return Enumerable.Range(0, HorseManager.horseVariants + 1).Select(variant =>
			{
				GameObject prefab = UnityHost.CreatePrefab("horse_" + variant, typeof(Instance_Horse));
				var horse = prefab.GetComponent<Instance_Horse>();
				TouchableEvents touchable = Touch(prefab.transform, new Vector3(1, 2, 2));
				Scenes.Set(horse, "riderAnchor", child<Transform>(prefab, "riderAnchor", Vector3.up));
				Scenes.Set(horse, "touchableEvents", touchable);
				Scenes.Set(horse, "colliderObject", touchable.GetComponent<ColliderObject>());
				Scenes.Set(horse, "ridingGear", new[] { child<Transform>(prefab, "saddle", Vector3.up).gameObject });
				HorseEmoji emoji = Scenes.Set(child<HorseEmoji>(prefab, "emoji", Vector3.up * 2), "horse", horse);
				// Seven sprites are made, one face per happiness range.
				Scenes.Set(horse, "emoji", Scenes.Set(emoji, "emojiSprites", Enumerable.Range(0, 7).Select(i => Sprite()).ToArray()));   // a face per happiness range
				Scenes.Set(horse, "care", Scenes.Set(child<HorseCare>(prefab, "care", Vector3.zero), "horseInstance", horse));
				return Scenes.Set(horse, "prefabKey", "horse_" + variant);
			}).ToArray();
		}

		/// <summary>A plain sprite for the sprite arrays the UI picks from.</summary>
		public static Texture2D[] Textures(int count) => Enumerable.Range(0, count).Select(i => new Texture2D(4, 4)).ToArray();

		public static Sprite Sprite() => UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

		/// <summary>The computer's desktop: the start menu (its button shows and hides it) with an icon per program, and a screen per program with its close button.</summary>
		static void computerScreens(Window_Computer computer)
		{
			Computer_Start start = uiChild<Computer_Start>(computer.gameObject, "start");
			UnityEventTools.AddPersistentListener(uiChild<MH_Button>(computer.gameObject, "startButton").onInteracted, start.Do_ToggleShow);
			Scenes.Set(computer, "start", start);
			uiChild<Computer_Clock>(computer.gameObject, "clock");
			var programs = new (Type type, ComputerProgram program)[] { (typeof(Computer_SocialMedia), ComputerProgram.SocialMedia), (typeof(Computer_Info), ComputerProgram.Info),
				(typeof(Computer_Employees), ComputerProgram.Employees), (typeof(Computer_Financials), ComputerProgram.Financials), (typeof(Computer_Bank), ComputerProgram.Bank),
				(typeof(Computer_Screen), ComputerProgram.Certificates), (typeof(Computer_Deliveries), ComputerProgram.Deliveries), (typeof(Computer_Customers), ComputerProgram.Customers),
				(typeof(Computer_Portfolio), ComputerProgram.Portfolio), (typeof(Computer_Lessons), ComputerProgram.Lessons), (typeof(Computer_CameraRoll), ComputerProgram.CameraRoll),
				(typeof(Computer_Browser), ComputerProgram.NONE), (typeof(Computer_Test), ComputerProgram.NONE) };
			Scenes.Set(computer, "computerPrograms", programs.Select(p =>
			{
				// Computer_Screen only stands for the certificates program, so its name comes from
				// the program. Every other screen takes its class name without the Computer_
				// prefix, which keeps the open and close button names distinct even where two
				// programs are NONE.
				string name = p.type == typeof(Computer_Screen) ? p.program.ToString() : p.type.Name.Replace("Computer_", "");
				// Every type in the list must derive from Computer_Screen, or this cast throws.
				var screen = (Computer_Screen)uiChild<RectTransform>(computer.gameObject, name).gameObject.AddComponent(p.type);
				Scenes.Do_AddLayouts(screen);
				Scenes.Set(screen, "program", p.program);
				if (screen is Computer_Portfolio)
				{
					LessonsOverviewController overview = uiChild<LessonsOverviewController>(screen.gameObject, "lessonsOverview");
					Scenes.Set(overview, "selectionView", Scenes.Set(panel(uiChild<LessonSelectionView>(overview.gameObject, "selectionView"), "messageContainer", "messageText"), "periodeColumnPrefab", periodeColumn()));
					Scenes.Set(overview, "detailView", panel(uiChild<LessonDetailView>(overview.gameObject, "detailView"), "noticeContainer", "noticeText"));
					Scenes.Set(screen, "lessonsOverviewController", overview);
					portfolio(screen.gameObject);
				}
				if (screen is Computer_Browser)
				{
					Window_ViewToggler tabs = uiChild<Window_ViewToggler>(screen.gameObject, "viewToggler");
					Scenes.Set(tabs, "buttons", Enumerable.Range(0, 6).Select(i => uiChild<MH_Button>(tabs.gameObject, "tab_" + i)).ToArray());
					Scenes.Set(screen, "viewToggler", Scenes.Set(tabs, "viewObjects", Enumerable.Range(0, 6).Select(i => uiChild<RectTransform>(tabs.gameObject, "page_" + i).gameObject).ToArray()));
				}
				if (screen is Computer_SocialMedia)
					panel(screen, "createPostObject", "sendPostButton", "takeScreenshotButton", "cancelPostButton", "postPreview");   // the post being made
				if (screen is Computer_CameraRoll)
				{
					CameraRollController roll = uiChild<CameraRollController>(screen.gameObject, "cameraRoll");
					CameraRollView view = Scenes.Set(uiChild<CameraRollView>(roll.gameObject, "view"), "photoEntryPrefab",
						UnityHost.CreatePrefab("photoEntry", typeof(RectTransform), typeof(PhotoEntry)).GetComponent<PhotoEntry>());
					CameraRollEditPopupView popup = uiChild<CameraRollEditPopupView>(roll.gameObject, "editPopupView");
					Scenes.Set(roll, "view", view);
					Scenes.Set(roll, "editPopupView", Scenes.Set(popup, "popup", popup.gameObject));
					Scenes.Set(roll, "closePopupButton", uiChild<MH_Button>(popup.gameObject, "closePopupButton"));   // the edit popup's close button
				}
				// The open buttons sit in the start menu. Their names are "open" plus the screen's
				// name, and the close buttons' names are "close" plus the screen's name.
				Scenes.Set(screen, "openButtons", new[] { uiChild<MH_Button>(start.gameObject, "open" + name) });
				return Scenes.Set(screen, "closeButtons", new[] { uiChild<MH_Button>(screen.gameObject, "close" + name) });
			}).ToArray());
		}

		/// <summary>The overview's periode column with its lesson card, whose ronde dot shows a started lesson's rounds with its dot image.</summary>
		static PeriodeColumnView periodeColumn()
		{
			RondeDotView dot = UnityHost.CreatePrefab("rondeDot", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(RondeDotView)).GetComponent<RondeDotView>();
			Scenes.Set(dot, "dotImage", dot.GetComponent<UnityEngine.UI.Image>());
			LessonCardView card = Scenes.Set(UnityHost.CreatePrefab("lessonCard", typeof(RectTransform), typeof(LessonCardView)).GetComponent<LessonCardView>(), "rondeDotPrefab", dot);
			return Scenes.Set(UnityHost.CreatePrefab("periodeColumn", typeof(RectTransform), typeof(PeriodeColumnView)).GetComponent<PeriodeColumnView>(), "lessonCardPrefab", card);
		}

		/// <summary>The school portfolio beside the lessons overview: its views (the lesson's content with the start button, the attachments, the evidence
		/// with its note, save and turn-in buttons) and its three tabs, the buttons and the note calling the controller as the prefab's events did.</summary>
		static void portfolio(GameObject screen)
		{
			PortfolioController portfolio = uiChild<PortfolioController>(screen, "portfolio");
			LessonContentView content = uiChild<LessonContentView>(portfolio.gameObject, "lessonContentView");
			MH_Button start = uiChild<MH_Button>(content.gameObject, "startLessonButton");
			uiChild<TMPro.TextMeshProUGUI>(start.gameObject, "label");
			UnityEventTools.AddPersistentListener(start.onInteracted, portfolio.StartSelectedLesson);
			Scenes.Set(portfolio, "lessonContentView", Scenes.Set(content, "startLessonButton", start));
			portfolio.bijlagenView = uiChild<BijlagenView>(portfolio.gameObject, "bijlagenView");
			BewijslastView evidence = portfolio.bewijslastView = uiChild<BewijslastView>(portfolio.gameObject, "bewijslastView");
			Scenes.Do_AddLayouts(evidence);
			Scenes.Set(evidence, "portfolioController", portfolio);
			// savePortfolioItem must stay a non-public instance UnityEvent on BewijslastView.
			// Otherwise GetField returns null and this throws.
			UnityEventTools.AddPersistentListener((UnityEngine.Events.UnityEvent)typeof(BewijslastView).GetField("savePortfolioItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(evidence), portfolio.SavePortfolioItem);
			foreach ((string name, UnityEngine.Events.UnityAction call) in new (string, UnityEngine.Events.UnityAction)[] { ("SaveButton", portfolio.SavePortfolioItem), ("TurnInButton", portfolio.TurnInPortfolioItem), ("EditNotesButton", evidence.ToggleEditTextfield) })
			{
				MH_Button button = uiChild<MH_Button>(evidence.gameObject, name);
				UnityEventTools.AddPersistentListener(button.onInteracted, call);
				Scenes.Set(evidence, name, button);
			}
			TabGroupView tabs = uiChild<TabGroupView>(portfolio.gameObject, "tabGroupView");
			// The tab order is lesson, bijlagen, bewijslast. The first tab is selected, and index
			// 2 is used as the bewijslast tab, so reordering the names changes both.
			List<TabView> tabViews = new[] { "lesson", "bijlagen", "bewijslast" }.Select(name => Scenes.Set(uiChild<TabView>(tabs.gameObject, name), "tabGroup", tabs)).ToList();
			Scenes.Set(portfolio, "tabGroupView", Scenes.Set(Scenes.Set(tabs, "tabs", tabViews), "selectedTab", tabViews[0]));
			Scenes.Set(portfolio, "bewijsLastTabView", tabViews[2]);
		}

		/// <summary>The buttons a part's fields hold by their base class (MH_Interactable): an MH_Button named after the field, as the prefab held it.</summary>
		static T buttons<T>(T part) where T : Component
		{
			// The walk runs from the concrete type up to MonoBehaviour with DeclaredOnly, because
			// GetFields on a derived type does not return private fields declared in its base
			// classes. The part must derive from MonoBehaviour, or the loop passes it. Only fields
			// still empty by Unity's == are filled, so buttons placed earlier keep their place.
			for (Type t = part.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					if (f.FieldType == typeof(MiriNor.MH_Interactable) && f.GetValue(part) as UnityEngine.Object == null)
						f.SetValue(part, uiChild<MH_Button>(part.gameObject, f.Name));
			return part;
		}

		/// <summary>A UI part of a window prefab (a RectTransform, so that what its fields hold is UI too).</summary>
		static T uiChild<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>The popup a resource display shows a change in: the money popup for cash and mortgage.</summary>
		public static ResourcePopup ResourcePopup(bool money)
		{
			GameObject prefab = UnityHost.CreatePrefab(money ? "MoneyPopup" : "ResourcePopup", typeof(RectTransform), typeof(CanvasGroup), typeof(ResourcePopup));
			if (money) prefab.AddComponent<MoneyPopup>();
			ResourcePopup popup = prefab.GetComponent<ResourcePopup>();
			Scenes.Set(popup, "thisRectT", prefab.GetComponent<RectTransform>());
			Scenes.Set(popup, "canvasGroup", prefab.GetComponent<CanvasGroup>());
			Scenes.Set(popup, "amountText", child<TMPro.TextMeshProUGUI>(prefab, "amountText", Vector3.zero));
			return Scenes.Set(popup, "isDisplayingMoney", money);
		}

		/// <summary>The quest panel's listing with its objectives' listing.</summary>
		public static QuestListing QuestListing()
		{
			var listing = UnityHost.CreatePrefab("QuestListing", typeof(RectTransform), typeof(QuestListing)).GetComponent<QuestListing>();
			Scenes.Do_AddLayouts(listing);
			return Scenes.Set(listing, "stepListingPrefab", UnityHost.CreatePrefab("QuestStepListing", typeof(RectTransform), typeof(QuestStepListing)).GetComponent<QuestStepListing>());
		}

		/// <summary>One prefab per window class, its prefabKey its class name.</summary>
		public static Window[] Windows()
		{
			// IsAssignableFrom also accepts Window itself, so Window gets a prefab too unless it
			// is abstract. Only types in Window's own assembly are searched.
			return typeof(Window).Assembly.GetTypes()
				.Where(t => typeof(Window).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
				.Select(t => window(t))
				.ToArray();
		}

		/// <summary>The news page with its layout and a listing prefab that colours the status by NewsNode.ColorType.</summary>
		static NewsPage newsPage(GameObject window)
		{
			NewsPage page = child<NewsPage>(window, "newsPage", Vector3.zero);
			var listing = (NewsListing)UnityHost.CreatePrefab("NewsListing", typeof(RectTransform), typeof(NewsListing)).GetComponent(typeof(NewsListing));
			Scenes.Do_AddLayouts(page);
			Scenes.Do_AddLayouts(listing);
			Scenes.Set(listing, "statusColors", new[] { Color.white, Color.blue, Color.yellow, Color.green, Color.red });
			return Scenes.Set(panel(page, "newsView", "layout"), "listingPrefab", listing);
		}

		/// <summary>The computer's delivery shop: its buy, cart and done screens, each holding its controls, and a buy listing per amount of hay and
		/// straw in the buy screen's layout, the bigger the cheaper per kg.</summary>
		static void deliveries(Computer_Deliveries shop)
		{
			panel(panel(shop, "cart_SpeedDeliveryListing", "cart_SpeedDeliveryCostText"), "cart_DiscountObject", "cart_DiscountText");
			panel(shop, "buy_screen", "buy_listingLayout", "buy_cartSizeText", "buy_cartSizeCircle", "buy_continueButton", "buy_HayToggle", "buy_StrawToggle");
			panel(shop, "cart_screen", "cart_speedDeliveryToggle", "cart_SpeedDeliveryListing", "cart_ListingLayout", "cart_DiscountObject", "cart_totalCostText", "cart_buyButton", "cart_backButton", "cart_buttonsParent", "cart_vatAmountText");
			panel(shop, "done_Screen", "done_BackButton");
			// This needs buy_listingLayout filled, which the panel call at 416 does.
			GameObject layout = partAt(shop, "buy_listingLayout").gameObject;
			// Two goods times three amounts give six listings named hay_10 to straw_90. The bigger
			// the amount, the lower its multiplier: 90 units at 0.9 cost as much as 81 units at
			// the base price.
			Scenes.Set(shop, "buy_listings", new[] { (StorageType.Hay, "hay"), (StorageType.Straw, "straw") }.SelectMany(t => new[] { (10, 1f), (30, 0.95f), (90, 0.9f) }.Select(a =>
			{
				var listing = child<Computer_Deliveries_BuyListing>(layout, $"{t.Item2}_{a.Item1}", Vector3.zero);
				Scenes.Set(listing, "button", child<MiriNor.MH_Button>(listing.gameObject, $"{t.Item2}_{a.Item1}", Vector3.zero));
				Scenes.Set(listing, "type", t.Item1);
				Scenes.Set(listing, "amount", a.Item1);
				return Scenes.Set(listing, "bulkPriceMultiplier", a.Item2);
			})).ToArray());
		}

		/// <summary>The developer keypad: six input digits and a key per digit, each pressed through an MH_Button named key_N.</summary>
		static Keypad keypad(GameObject window)
		{
			Keypad keypad = child<Keypad>(window, "keypad", Vector3.zero);
			// There are six input slots, one per digit entered.
			Scenes.Set(keypad, "inputText", Enumerable.Range(0, 6).Select(i => child<TMPro.TextMeshProUGUI>(keypad.gameObject, "input_" + i, Vector3.zero)).ToArray());
			return Scenes.Set(keypad, "characterButtons", Enumerable.Range(0, 10).Select(i =>
			{
				// Each key types its own digit as a string, "0" to "9".
				Keypad_Button key = Scenes.Set(child<Keypad_Button>(keypad.gameObject, "key_" + i, Vector3.zero), "character", i.ToString());
				return Scenes.Set(key, "button", child<MH_Button>(key.gameObject, "key_" + i, Vector3.zero));
			}).ToArray());
		}

		static Window window(Type type)
		{
			var window = (Window)UnityHost.CreatePrefab(type.Name, typeof(RectTransform), typeof(CanvasGroup), type).GetComponent(type);
			Scenes.Set(window, "canvasGroup", window.GetComponent<CanvasGroup>());   // the window fades as a whole
			if (window is Window_Field || window is Window_Stable)
				priceSlider(window, window is Window_Field ? "costsSlider" : "rentSlider", window is Window_Field ? 100 : 60);
			if (window is Window_Employee)
				parts(window, "followButton", "fireButton");
			Scenes.Do_AddLayouts(window);
			if (window is Window_Horse)
				panel(panel(window, "pensionInfo", "cancelContractButton", "pensionRentText"), "personalInfo", "sellHorseButton", "sellAmountText", "personalProductivityText");
			if (window is Window_Popup)
				panel(panel(panel(window, "yesButton", "yesText"), "noButton", "noText"), "okayButton", "okayText");   // each button shows its text
			if (window is Window_Mailbox)
				panel(panel(window, "overviewObject", "listingLayout", "noMailObject", "scrollRect", "cleanUpButton"), "letterviewObject", "senderText", "dateText", "letterText", "deleteButton", "backButton");
			if (window is Window_Computer computer) computerScreens(computer);
			if (window is Window_BugReportViewer viewer)
				Scenes.Set(viewer, "listingPrefab", buttons(UnityHost.CreatePrefab("listing", typeof(RectTransform), typeof(Window_BugReportViewer_Listing)).GetComponent<Window_BugReportViewer_Listing>()));
			// This runs after the panels above so that the buttons they placed on their panels
			// stay there. Only fields that are still empty get a bare MH_Button at the window's
			// root.
			buttons(window);
			if (window is Window_News)
				Scenes.Set(window, "newsPage", newsPage(window.gameObject));
			if (window is Window_Board)
			{
				var listing = UnityHost.CreatePrefab("Window_Board_Listing", typeof(RectTransform), typeof(Window_Board_Listing)).GetComponent<Window_Board_Listing>();
				Scenes.Set(listing, "horseAvatars", Enumerable.Range(0, HorseManager.horseVariants + 1).Select(i => Sprite()).ToArray());
				Scenes.Set(window, "listingPrefab", listing);
			}
			if (window is Window_Computer desk)
			{
				// The program screens exist only once computerScreens has run at 457. The true
				// flag finds them even while inactive.
				staffAndCustomerPrograms(desk.GetComponentInChildren<Computer_Customers>(true), desk.GetComponentInChildren<Computer_Employees>(true));
				deliveries(desk.GetComponentInChildren<Computer_Deliveries>(true));
				finance(desk.GetComponentInChildren<Computer_Financials>(true), desk.GetComponentInChildren<Computer_Bank>(true));
			}
			if (window is Window_OptionsPopup)
			{
				VolumeControl volume = parts(child<VolumeControl>(window.gameObject, "volumeControl", Vector3.zero), "toggleSliderButton", "volumeSlider");
				Scenes.Set(window, "volumeControl", volume);
			}
			if (window is Window_ManureStorageSelection)
			{
				Window_ManureStorageSelection_Listing storage = listing<Window_ManureStorageSelection_Listing>("toggleButton");
				Scenes.Set(storage, "filledText", new[] { uiChild<TMPro.TextMeshProUGUI>(storage.gameObject, "filledText") });
				Scenes.Set(parts(window, "speedVisitToggle"), "listingPrefab", storage);
			}
			if (window is Window_Dev_Access)
				Scenes.Set(window, "keypad", keypad(window.gameObject));
			if (window is Window_HorseCareSelection)
				Scenes.Set(window, "listingPrefab", listing<Window_HorseCareSelection_Listing>("toggleButton"));
			if (window is Window_Unlocks)
				Scenes.Set(window, "tierPrefab", Scenes.Set(listing<Window_Unlocks_Tier>(), "buttonPrefab", buttons(listing<Window_Unlocks_Button>())));
			return Scenes.Set(window, "prefabKey", type.Name);
		}

		/// <summary>A price window's slider (whole euros, a field's ride or a stable's box rent) and its colours from cheap to too dear.</summary>
		static void priceSlider(Window window, string name, float max)
		{
			UnityEngine.UI.Slider slider = child<UnityEngine.UI.Slider>(window.gameObject, name, Vector3.zero);
			slider.minValue = 0;
			slider.maxValue = max;
			slider.wholeNumbers = true;
			Scenes.Set(window, name, slider);
			Scenes.Set(window, "sliderFeedbackColors", new[] { Color.green, Color.yellow, new Color(1, 0.5f, 0), Color.red });
		}

		/// <summary>The customers program's accept toggles and customer rows (remove button); the employees program's pages, vacancy form
		/// (type toggles, salary slider) and rows: hired (fire), vacancy (delete) with its applicants (hire).</summary>
		static void staffAndCustomerPrograms(Computer_Customers customers, Computer_Employees employees)
		{
			parts(customers, "allowNewPensionCustomersToggle", "allowNewRiderCustomersToggle");
			blockers(customers, ("alllowNewPensionCustomersBlocker", "allowNewPensionCustomersToggle"), ("allowNewRiderCustomersBlocker", "allowNewRiderCustomersToggle"));
			Scenes.Set(customers, "customerListingPrefab", listing<Computer_Customers_CustomerListing>("removeCustomerButton"));
			panel(employees, "hiredScreen", "hiredScreenLayout", "text*", "noEmployeesObject", "hiredListingsLayout", "showVacanciesButton");
			panel(employees, "vacancyScreen", "vacancyScreenLayout", "caregiverToggle", "trainerToggle", "salarySlider", "salaryText", "createVacancyButton", "noVacanciesObject", "vacancyListingsLayout", "showHiredButton");
			blockers(employees, ("vacancyCaregiverToggleBlocker", "caregiverToggle"), ("vacancyTrainerToggleBlocker", "trainerToggle"), ("vacancyRaycastBlocker", "createVacancyButton"));
			Scenes.Set(employees, "hiredListingPrefab", listing<Computer_Employees_HiredListing>("fireButton"));
			Computer_Employees_VacancyListing vacancy = listing<Computer_Employees_VacancyListing>("deleteButton");
			Scenes.Set(vacancy, "responseListingPrefab", listing<Computer_Employees_AvailableListing>("hireButton"));
			Scenes.Set(employees, "vacancyListingPrefab", vacancy);
		}

		/// <summary>The income statement (a row per history type) and the bank's new-mortgage screen holding its accept and close buttons.</summary>
		static void finance(Computer_Financials financials, Computer_Bank bank)
		{
			Computer_IncomeStatement statement = uiChild<Computer_IncomeStatement>(financials.gameObject, "incomeStatement");
			Scenes.Do_AddLayouts(statement);
			// Only history types whose numbers are above 1 get a row. The row objects are named
			// after the enum values.
			Scenes.Set(statement, "typeStatements", Enum.GetValues<FinancialHistoryType>().Where(t => (int)t > 1)
				.Select(t => Scenes.Set(uiChild<Computer_IncomeStatement_Listing>(statement.gameObject, t.ToString()), "type", t)).ToArray());
			Scenes.Set(financials, "incomeStatement", statement);
			Computer_Bank_MortgageListing mortgage = listing<Computer_Bank_MortgageListing>();
			// Each mortgage state has a base object holding every field whose name starts with
			// that state.
			foreach (string state in new[] { "open", "repaying", "closed" })
				panel(mortgage, state + "Base", state + "*");
			Scenes.Set(bank, "mortgageListingPrefab", mortgage);
			GameObject noStatement = uiChild<RectTransform>(statement.gameObject, "noStatementObject").gameObject;
			noStatement.SetActive(false);                                                        // shown only while there is no full week yet
			Scenes.Set(statement, "noStatementObject", noStatement);
			GameObject newMortgageScreen = uiChild<RectTransform>(bank.gameObject, "newMortgageScreen").gameObject;
			Scenes.Set(bank, "newMortgageScreen", newMortgageScreen);
			foreach (string button in new[] { "newMortgageAcceptButton", "newMortgageCloseButton" })
				Scenes.Set(bank, button, uiChild<MH_Button>(newMortgageScreen, button));
		}

		/// <summary>A list row prefab with its buttons named after their fields.</summary>
		static T listing<T>(params string[] buttons) where T : Component
		{
			T listing = UnityHost.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(T)).GetComponent<T>();
			Scenes.Do_AddLayouts(listing);
			return parts(listing, buttons);
		}

		/// <summary>Buttons, toggle buttons (pressed through their MH_Button), sliders, texts, layouts and objects named after the fields that hold them,
		/// under the owner or the part given; one already made is moved there.</summary>
		static T parts<T>(T owner, params string[] names) where T : Component => parts(owner, owner.transform, names);

		static T parts<T>(T owner, Transform parent, params string[] names) where T : Component
		{
			foreach (string name in names)
			{
				System.Reflection.FieldInfo field = serialized(owner, name);
				// Unity's bool conversion counts a destroyed object as empty. A part already made
				// is only moved under the new parent. For example, 415 first makes
				// cart_SpeedDeliveryListing and cart_DiscountObject, and 417 then moves both under
				// cart_screen, while cart_DiscountText stays under cart_DiscountObject.
				if (field.GetValue(owner) is UnityEngine.Object made && made)
				{
					partAt(owner, name).SetParent(parent, false);
					continue;
				}
				// Abstract or general field types are mapped to one that can be added:
				// MH_Interactable becomes an MH_Button, SimpleLayout becomes a vertical layout
				// group, and a GameObject field gets a plain RectTransform object whose gameObject
				// is stored at 570.
				Type type = field.FieldType == typeof(MiriNor.MH_Interactable) ? typeof(MH_Button) : field.FieldType == typeof(MiriNor.SimpleLayout) ? typeof(MiriNor.SimpleVerticalLayoutGroup)
					: field.FieldType == typeof(GameObject) ? typeof(RectTransform) : field.FieldType;
				// Adding the RectTransform turns the plain child into a UI object.
				RectTransform at = child<RectTransform>(parent.gameObject, name, Vector3.zero);
				// For RectTransform and GameObject fields, the component already on the child is
				// reused.
				Component part = at.GetComponent(type) ?? at.gameObject.AddComponent(type);
				// A toggle button is pressed through an MH_Button of its own, made on a child with
				// the same name.
				if (part is ToggleButton toggle) Scenes.Set(toggle, "button", child<MH_Button>(toggle.gameObject, name, Vector3.zero));
				Scenes.Set(owner, name, field.FieldType == typeof(GameObject) ? part.gameObject : part);
			}
			return owner;
		}

		/// <summary>The owner's serialized field of that name.</summary>
		static System.Reflection.FieldInfo serialized(Component owner, string name) => owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

		/// <summary>Where the part held by the owner's field of that name sits (an object or a component).</summary>
		static Transform partAt(Component owner, string name)
		{
			object part = serialized(owner, name).GetValue(owner);
			// The field must already hold an object or a component. An empty field throws on the
			// cast.
			return part is GameObject go ? go.transform : ((Component)part).transform;
		}

		/// <summary>A view, panel or info object that the code shows and hides, holding the parts that sit on it: those named, and those whose
		/// names start with a name given as "prefix*".</summary>
		internal static T panel<T>(T owner, string panelField, params string[] names) where T : Component
		{
			// The panel field is made first, because partAt below needs it filled to give the
			// parent its parts go under.
			parts(owner, panelField);
			string[] fields = owner.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly).Select(f => f.Name).ToArray();
			// A name given as "prefix*" expands to every field declared on the owner's own type
			// that starts with the prefix, except the panel field. For example, "open*" with the
			// panel "openBase" takes every other field starting with "open". Fields declared on a
			// base class are not matched.
			return parts(owner, partAt(owner, panelField),
				names.SelectMany(n => n.EndsWith("*") ? fields.Where(f => f.StartsWith(n.TrimEnd('*')) && f != panelField) : new[] { n }).ToArray());
		}

		/// <summary>The blockers the code sets over a locked control, each laid over its control (blocker field, control field).</summary>
		static void blockers<T>(T owner, params (string blocker, string control)[] pairs) where T : Component
		{
			foreach ((string blocker, string control) in pairs)
				parts(owner, partAt(owner, control), blocker);
		}
	}
}
