using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SELTAVEL;
using MH_Button = MiriNor.MH_Button;
using TouchableEvents = MiriNor.TouchableEvents;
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
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "NewGame", "newSaveFile.json")), template);
			return template;
		}

		/// <summary>The character models by key: customers and staff (male_N, female_N), the fixed characters, the dog and the lawnmowers.</summary>
		public static CharacterModel[] Characters()
		{
			var models = new List<CharacterModel>();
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
			models.Add(model<CharacterModel_Lawnmower>("lawnmowerpro"));
			return models.ToArray();
		}

		static T model<T>(string key) where T : CharacterModel
		{
			GameObject prefab = UnityHost.CreatePrefab(key, typeof(T));
			TouchableEvents touchable = touch(prefab.transform, new Vector3(1, 2, 1));
			Scenes.Set(prefab.GetComponent<T>(), "touchableEvents", touchable);
			Scenes.Set(prefab.GetComponent<T>(), "colliderObject", touchable.GetComponent<ColliderObject>());
			return Scenes.Set(prefab.GetComponent<T>(), "prefabKey", key);
		}

		/// <summary>A prefab per building type of the BuildingDatabase, prefabKey its typeID, with the grid size of its entry and the parts its Instance class uses:
		/// a stable's boxes, a storage's bale slots, a field's ride anchors, a manure storage's layers.</summary>
		public static Instance_Building[] Buildings()
		{
			return BuildingDatabase.Get_AllEntries().Select(building).ToArray();
		}

		static Instance_Building building(BuildingDataEntry entry)
		{
			string id = entry.typeID;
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
			if (instance is Instance_House house)
				Scenes.Set(house, "computer", Scenes.Set(child<ComputerInstance>(prefab, "computer", Vector3.zero), "building", house));
			Scenes.Set(instance, "prefabKey", id);
			if (instance is Instance_Stable stable)
				Scenes.Set(stable, "horseAreas", Enumerable.Range(0, (id.StartsWith("stable_big") ? 8 : 4) + 2 * entry.stage).Select(i =>
				{
					HorseArea_Stable box = child<HorseArea_Stable>(prefab, "box_" + i, new Vector3(i, 0, 0));
					Scenes.Set(box, "stable", stable);
					Scenes.Set(box, "horseAnchor", box.transform);
					return box;
				}).ToArray());
			if (instance is Instance_Storage storage)
			{
				Type layerType = typeof(Instance_Storage).GetNestedType("StorageLayer", System.Reflection.BindingFlags.NonPublic);
				Array layers = Array.CreateInstance(layerType, 3);
				for (int l = 0; l < layers.Length; l++)
				{
					object layer = Activator.CreateInstance(layerType);
					layerType.GetField("anchors").SetValue(layer, Enumerable.Range(0, 10).Select(i => child<Transform>(prefab, $"bale_{l}_{i}", new Vector3(i % 4, l, i / 4))).ToArray());
					layers.SetValue(layer, l);
				}
				Scenes.Set(storage, "storageLayers", layers);
			}
			if (instance is Instance_Field field)
				Scenes.Set(field, "horseAnchors", Enumerable.Range(0, 4).Select(i => child<Transform>(prefab, "ride_" + i, new Vector3(i, 0, 0))).ToArray());
			if (instance is Instance_ManureStorage manure)
				Scenes.Set(manure, "manureLayers", Enumerable.Range(0, 3).Select(i => child<Transform>(prefab, "manure_" + i, new Vector3(0, i, 0)).gameObject).ToArray());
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
			TouchableEvents touchable = touch(middlePoint, new Vector3(size.x, 1, size.y));
			Scenes.Set(input, "touchableEvents", new[] { touchable });
			Scenes.Set(input, "middlePoint", middlePoint);
			Scenes.Set(instance, "input", input);
			Scenes.Set(instance, "touchableEvents", new[] { touchable });
			Scenes.Set(instance, "colliderObjects", new[] { touchable.GetComponent<ColliderObject>() });
			Scenes.Set(movement, "middlePoint", middlePoint);
			Scenes.Set(movement, "size", size);
			Scenes.Set(movement, "gridBuilding", gridBuilding);
			Scenes.Set(gridBuilding, "gridObject", instance);
			Scenes.Set(instance, "movement", movement);
			return Scenes.Set(instance, "gridBuilding", gridBuilding);
		}

		/// <summary>The overgrown grass patch the grass manager spreads over free tiles.</summary>
		public static OvergrownGrass Grass() => (OvergrownGrass)gridObject("grass", typeof(OvergrownGrass), Vector2Int.one);

		/// <summary>The part a tap lands on: a box collider standing on the parent's point, the TouchableEvents its ITouchable parts listen to,
		/// and the ColliderObject that switches it off.</summary>
		static TouchableEvents touch(Transform parent, Vector3 size)
		{
			var go = new GameObject("touch");
			go.transform.SetParent(parent, false);
			go.AddComponent<ColliderObject>();
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0, size.y * 0.5f, 0);
			box.size = size;
			return go.AddComponent<TouchableEvents>();
		}

		static T child<T>(GameObject parent, string name, Vector3 position) where T : Component
		{
			var go = typeof(T) == typeof(RectTransform) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = position;
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>The horses by variant (horse_0 is the unicorn), with the riding gear their care and rides switch.</summary>
		public static Instance_Horse[] Horses()
		{
			return Enumerable.Range(0, HorseManager.horseVariants + 1).Select(variant =>
			{
				GameObject prefab = UnityHost.CreatePrefab("horse_" + variant, typeof(Instance_Horse));
				var horse = prefab.GetComponent<Instance_Horse>();
				TouchableEvents touchable = touch(prefab.transform, new Vector3(1, 2, 2));
				Scenes.Set(horse, "touchableEvents", touchable);
				Scenes.Set(horse, "colliderObject", touchable.GetComponent<ColliderObject>());
				Scenes.Set(horse, "ridingGear", new[] { child<Transform>(prefab, "saddle", Vector3.up).gameObject });
				return Scenes.Set(horse, "prefabKey", "horse_" + variant);
			}).ToArray();
		}

		/// <summary>A plain sprite for the sprite arrays the UI picks from.</summary>
		public static Texture2D[] Textures(int count) => Enumerable.Range(0, count).Select(i => new Texture2D(4, 4)).ToArray();

		public static Sprite Sprite() => UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

		/// <summary>One prefab per window class, its prefabKey its class name.</summary>
		public static Window[] Windows()
		{
			return typeof(Window).Assembly.GetTypes()
				.Where(t => typeof(Window).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
				.Select(t => window(t))
				.ToArray();
		}

		static Window window(Type type)
		{
			var window = (Window)UnityHost.CreatePrefab(type.Name, typeof(RectTransform), type).GetComponent(type);
			Scenes.Do_AddLayouts(window);
			if (window is Window_Computer) computer(window);
			return Scenes.Set(window, "prefabKey", type.Name);
		}

		/// <summary>The computer's income statement (a row per history type) and bank (its new-mortgage screen holding accept and close), each opened by its button on the desktop.</summary>
		static void computer(Window window)
		{
			Computer_Financials financials = program<Computer_Financials>(window, ComputerProgram.Financials, "financialsButton");
			Computer_IncomeStatement statement = child<Computer_IncomeStatement>(financials.gameObject, "incomeStatement", Vector3.zero);
			Scenes.Do_AddLayouts(statement);
			Scenes.Set(statement, "typeStatements", Enum.GetValues<FinancialHistoryType>().Where(t => (int)t > 1)
				.Select(t => Scenes.Set(child<Computer_IncomeStatement_Listing>(statement.gameObject, t.ToString(), Vector3.zero), "type", t)).ToArray());
			Computer_Bank bank = program<Computer_Bank>(window, ComputerProgram.Bank, "bankButton");
			GameObject newMortgageScreen = child<RectTransform>(bank.gameObject, "newMortgageScreen", Vector3.zero).gameObject;
			Scenes.Set(bank, "newMortgageScreen", newMortgageScreen);
			foreach (string button in new[] { "newMortgageAcceptButton", "newMortgageCloseButton" })
				Scenes.Set(bank, button, child<MH_Button>(newMortgageScreen, button, Vector3.zero));
			Scenes.Set(window, "computerPrograms", new Computer_Screen[] { Scenes.Set(financials, "incomeStatement", statement), bank });
		}

		static T program<T>(Window window, ComputerProgram kind, string openButton) where T : Computer_Screen
		{
			T screen = child<RectTransform>(window.gameObject, typeof(T).Name, Vector3.zero).gameObject.AddComponent<T>();
			Scenes.Do_AddLayouts(screen);
			Scenes.Set(screen, "openButtons", new[] { child<MH_Button>(window.gameObject, openButton, Vector3.zero) });
			return Scenes.Set(screen, "program", kind);
		}
	}
}
