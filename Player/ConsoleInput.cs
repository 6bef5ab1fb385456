using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using MiriNor;
using TMPro;
using UnityEngine;
using SELTAVEL;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	/// <summary>The console's hand on the screen, since a console has no pointer: "buttons" lists the buttons shown,
	/// "press N" (or "press name") presses one (the pointer events go to the button itself), "hold", "type" and "set" work a
	/// hold button, a text field and a slider or toggle; "objects" lists what takes touch in the world, "touch", "hold" and "drag"
	/// put the mouse there through the main camera; "key" presses a key; "scene" loads a scene; "send object method [text]" sends
	/// a message as the web page hosting the observer view does (its token, the selected node), "quit" quits.</summary>
	public static class ConsoleInput
	{
		static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

		public static void Do_StartReading()
		{
			SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[scene {scene.buildIndex} {scene.name} loaded]");
			TimeManager.onNewHourStep.AddListener(() => Console.WriteLine($"[day {Singleton<TimeManager>.Instance.CurrentDay + 1}, {Singleton<TimeManager>.Instance.CurrentTime.Hour}:00]"));
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
			}) { IsBackground = true };
			reader.Start();
		}

		/// <summary>Runs what was typed since the last frame.</summary>
		public static void Do_RunCommands()
		{
			while (lines.TryDequeue(out string line))
				Do_Run(line);
		}

		/// <summary>Runs one typed command.</summary>
		public static void Do_Run(string line)
		{
			{
				string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0) return;
				switch (parts[0])
				{
					case "buttons":
						MH_InteractableUI[] shown = get_Buttons();
						for (int i = 0; i < shown.Length; i++)
							Console.WriteLine($"  {i}: {get_Path(shown[i].transform)}" + (get_Label(shown[i]) is string label && label != "" ? $" \"{label}\"" : "") + (get_IsBlocked(shown[i]) ? " (blocked)" : "") + (shown[i].Get_IsInputEnabled(true) ? "" : " (disabled)"));
						break;
					case "texts":
						foreach (Graphic text in UnityEngine.Object.FindObjectsByType<Graphic>(FindObjectsSortMode.None).Where(get_IsShownText).OrderBy(t => get_Path(t.transform)))
							if (parts.Length < 2 || $"{get_Path(text.transform)} {get_Text(text)}".Contains(parts[1], StringComparison.OrdinalIgnoreCase))
								Console.WriteLine($"  {get_Path(text.transform)}: {get_Text(text)}");
						break;
					case "press":
						MH_InteractableUI[] buttons = get_Buttons();
						string which = parts.Length > 1 ? parts[1] : "";
						MH_InteractableUI button = int.TryParse(which, out int index) && index >= 0 && index < buttons.Length ? buttons[index]
							: buttons.FirstOrDefault(b => b.name == which);
						if (button == null) { Console.WriteLine("No such button; type 'buttons'"); break; }
						if (!do_RefuseBlocked(button)) Do_Press(button);
						break;
					case "objects":
						TouchableEvents[] touchables = get_Touchables();
						for (int i = 0; i < touchables.Length; i++)
							if (parts.Length < 2 || get_Name(touchables[i]).Contains(parts[1], StringComparison.OrdinalIgnoreCase))
								Console.WriteLine($"  {i}: {get_Name(touchables[i])} {get_Cell(touchables[i])}");
						foreach (HorseArea area in UnityEngine.Object.FindObjectsByType<HorseArea>(FindObjectsSortMode.None).Where(a => a.isActiveAndEnabled).OrderBy(a => a.name))
							if (parts.Length < 2 || area.name.Contains(parts[1], StringComparison.OrdinalIgnoreCase))
								Console.WriteLine($"  {area.name} {get_Cell(area)} (a horse's place: drag the camera over it)");
						break;
					case "touch":
					case "hold":
						string[] target = (parts.Length > 1 ? parts[1] : "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
						HoldButton holdButton = parts[0] == "hold" && target.Length > 0 ? get_Shown<HoldButton>(target[0]) : null;
						int given = target.Length >= 2 && int.TryParse(target[0], out _) && int.TryParse(target[1], out _) ? 2 : 1;
						float seconds = parts[0] == "touch" ? 0f : target.Length > given && float.TryParse(target[given], out float s) ? s : 1.5f;
						if (holdButton != null) { if (!do_RefuseBlocked(holdButton)) Do_Hold(holdButton, seconds); break; }
						if (!get_WorldPoint(target, out Vector2 point)) { Console.WriteLine("No such object or cell; type 'objects'"); break; }
						Do_Touch(point, seconds);
						break;
					case "drag":
						string[] cells = (parts.Length > 1 ? parts[1] : "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
						if (cells.Length != 4 || !get_WorldPoint(cells[..2], out Vector2 from) || !get_WorldPoint(cells[2..], out Vector2 to)) { Console.WriteLine("Usage: drag <x1> <z1> <x2> <z2>"); break; }
						PointerHost.Do_Press(from);
						for (int i = 1; i <= 20; i++) PointerHost.Do_MoveTo(Vector2.Lerp(from, to, Mathf.Min(1f, i / 10f)));   // the finger rests before it lifts: no glide
						PointerHost.Do_Release();
						Console.WriteLine($"  camera over {get_Cell(CameraControls.Instance)}");
						break;
					case "key":
						if (parts.Length < 2 || !Enum.TryParse(parts[1], true, out Key key) || key == Key.None) { Console.WriteLine("Usage: key <name> (w, a, s, d, r, tab, pageup, ...)"); break; }
						Keyboard.current[key].Do_SetPressed(true);
						UnityHost.RunFrames(1);
						Keyboard.current[key].Do_SetPressed(false);
						UnityHost.RunFrames(1);
						Console.WriteLine($"  camera at {Camera.main.transform.position}");
						break;
					case "type":
						string[] typed = (parts.Length > 1 ? parts[1] : "").Split(' ', 2);
						TMP_InputField field = get_Shown<TMP_InputField>(typed[0]);
						if (field == null) { Console.WriteLine("No such text field"); break; }
						if (!do_RefuseBlocked(field)) Do_Type(field, typed.Length > 1 ? typed[1] : "");
						break;
					case "set":
						string[] setting = (parts.Length > 1 ? parts[1] : "").Split(' ', 2);
						if (setting.Length < 2 || !Do_Set(setting[0], setting[1])) Console.WriteLine("Usage: set <slider|toggle> <value> (0..1 for a slider, true/false for a toggle)");
						break;
					case "scene":
						if (parts.Length < 2 || !int.TryParse(parts[1], out int scene)) { Console.WriteLine("Usage: scene <index>"); break; }
						SceneManager.LoadScene(scene);
						break;
					case "send":
						string[] message = (parts.Length > 1 ? parts[1] : "").Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
						GameObject receiver = message.Length >= 2 ? GameObject.Find(message[0]) : null;
						if (receiver == null) { Console.WriteLine("Usage: send <object> <method> [text]"); break; }
						receiver.SendMessage(message[1], message.Length > 2 ? message[2] : null, SendMessageOptions.RequireReceiver);
						break;
					case "quit":
						Application.Quit();
						break;
					default:
						Console.WriteLine("Commands: buttons, texts [text], press <number|name>, hold <button> <seconds>, type <field> <text>, set <slider|toggle> <value>, "
							+ "objects [text], touch <object|x z>, hold <object|x z> [seconds], drag <x1> <z1> <x2> <z2>, key <name>, scene <index>, send <object> <method> [text], quit");
						break;
				}
			}
		}

		/// <summary>Presses and releases the pointer on a button: the scenes' UI has no layout here, so the events go to the button itself.</summary>
		public static void Do_Press(MH_InteractableUI button)
		{
			var pointer = new PointerEventData(EventSystem.current) { position = PointerHost.Get_ScreenPosition(button.gameObject) };
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerClickHandler);
		}

		/// <summary>Holds the pointer down on a hold button for that long, then lets go.</summary>
		public static void Do_Hold(MH_Button button, float seconds)
		{
			var pointer = new PointerEventData(EventSystem.current) { position = PointerHost.Get_ScreenPosition(button.gameObject) };
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerDownHandler);
			UnityHost.RunFrames(Mathf.Max(1, Mathf.RoundToInt(seconds / UnityHost.FrameDeltaTime)));
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerClickHandler);
		}

		/// <summary>Puts the mouse on a screen point, presses it (held that long) and lets go: the InputManager's raycast decides what is touched.</summary>
		public static void Do_Touch(Vector2 point, float seconds = 0f)
		{
			PointerHost.Do_Press(point);
			UnityHost.RunFrames(Mathf.RoundToInt(seconds / UnityHost.FrameDeltaTime));
			PointerHost.Do_Release();
		}

		/// <summary>Clicks a text field, clears what it held and types the text, then Enter.</summary>
		public static void Do_Type(TMP_InputField field, string text)
		{
			ExecuteEvents.Execute(field.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			field.Do_Type(new string('\b', field.text.Length) + text + "\n");
		}

		/// <summary>Sets a slider (a share 0..1 of its range, the pointer pressed on its rail) or a toggle.</summary>
		public static bool Do_Set(string name, string value)
		{
			if (do_RefuseBlocked(get_Settable(name))) return true;
			if (get_Shown<Toggle>(name) is Toggle toggle && bool.TryParse(value, out bool isOn))
			{
				if (toggle.isOn != isOn) ExecuteEvents.Execute(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
				return true;
			}
			if (!float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float share)) return false;
			if (get_Shown<Slider>(name) is Slider slider)
			{
				slider.value = Mathf.Lerp(slider.minValue, slider.maxValue, share);
				return true;
			}
			if (!(get_Shown<MH_Slider>(name) is MH_Slider mhSlider)) return false;
			var rail = (RectTransform)typeof(MH_Slider).GetField("railRectT", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mhSlider);
			Rect rect = rail.rect;
			Mouse.current.Do_SetPosition(RectTransformUtility.WorldToScreenPoint(null, rail.TransformPoint(new Vector3(rect.xMin + share * rect.width, rect.center.y))));
			Mouse.current.leftButton.Do_SetPressed(true);
			UnityHost.RunFrames(1);
			ExecuteEvents.Execute(mhSlider.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
			UnityHost.RunFrames(1);
			Mouse.current.leftButton.Do_SetPressed(false);
			UnityHost.RunFrames(1);
			return true;
		}

		/// <summary>The screen point of a world object that takes touch (by name or number from "objects"), or of a grid cell "x z", through the main camera.</summary>
		static bool get_WorldPoint(string[] target, out Vector2 point)
		{
			point = default;
			if (target.Length >= 2 && int.TryParse(target[0], out int x) && int.TryParse(target[1], out int z) && Singleton<GridManager>.Instance != null)
			{
				point = Camera.main.WorldToScreenPoint(Singleton<GridManager>.Instance.Get_GridPositionToWorldPosition(new Vector2Int(x, z), true));
				return true;
			}
			TouchableEvents[] touchables = get_Touchables();
			string name = target.Length > 0 ? target[0] : "";
			TouchableEvents touchable = int.TryParse(name, out int index) && index >= 0 && index < touchables.Length ? touchables[index]
				: touchables.FirstOrDefault(t => get_Name(t).Equals(name, StringComparison.OrdinalIgnoreCase));
			if (touchable == null) return false;
			point = PointerHost.Get_ScreenPosition(touchable.gameObject);
			return true;
		}

		/// <summary>The world's touchable parts that a ray can hit now.</summary>
		static TouchableEvents[] get_Touchables()
		{
			return UnityEngine.Object.FindObjectsByType<TouchableEvents>(FindObjectsSortMode.None)
				.Where(t => t.isActiveAndEnabled && t.GetComponent<Collider>() is Collider c && c.enabled && !(t.transform is RectTransform))
				.OrderBy(t => get_Name(t)).ToArray();
		}

		/// <summary>The name of what a touchable part belongs to: the nearest object that listens to touch.</summary>
		static string get_Name(TouchableEvents touchable)
		{
			Transform owner = touchable.transform;
			while (owner.parent != null && !owner.GetComponents<MonoBehaviour>().Any(c => c is ITouchable)) owner = owner.parent;
			return owner.name.Replace("(Clone)", "");
		}

		static string get_Cell(Component part)
		{
			if (Singleton<GridManager>.Instance == null) return "";
			Vector2Int cell = Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(part.GetComponent<Collider>() is Collider c ? c.bounds.center : part.transform.position);
			return $"({cell.x}, {cell.y})";
		}

		static T get_Shown<T>(string name) where T : Component
		{
			return UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).LastOrDefault(c => get_IsShown(c) && c.name == name);
		}

		/// <summary>What the screen shows: active and not under a CanvasGroup faded out (a hidden window stays active at alpha 0).</summary>
		static bool get_IsShown(Component part) => part.gameObject.activeInHierarchy && !part.GetComponentsInParent<CanvasGroup>().Any(g => g.alpha == 0);

		static bool get_IsShownText(Graphic text) => (text is TMP_Text || text is Text) && text.isActiveAndEnabled && get_IsShown(text) && get_Text(text) != "";

		static string get_Text(Graphic text) => (text is TMP_Text tmp ? tmp.text : ((Text)text).text) ?? "";

		/// <summary>Whether an active blocker stops the pointer before it reaches the part: a window's or the keypad's raycast blocker, or one the code
		/// sets over a locked control, covers what its parent holds (a blocker laid on the control itself covers the control).</summary>
		static bool get_IsBlocked(Component part)
		{
			Transform from = null;
			for (Transform t = part.transform; t != null; from = t, t = t.parent)
				foreach (Transform blocker in t)
					if (blocker != from && blocker.gameObject.activeInHierarchy && (blocker.name.EndsWith("Blocker", StringComparison.OrdinalIgnoreCase) || blocker.GetComponent<RaycastBlocker>() != null)) return true;
			return false;
		}

		/// <summary>Says so when a blocker stops the pointer before the control, as the screen's blocker eats the press.</summary>
		static bool do_RefuseBlocked(Component control)
		{
			if (control == null || !get_IsBlocked(control)) return false;
			Console.WriteLine($"{control.name} is covered by a blocker: the press does not reach it");
			return true;
		}

		/// <summary>The text a button shows: its own, else that of the list row it stands alone in (a listing's name beside its button).</summary>
		static string get_Label(Component button)
		{
			static string texts(Transform part) => string.Join(" / ", part.GetComponentsInChildren<Graphic>().Where(get_IsShownText).Select(get_Text));
			Transform row = button.transform;
			while (row != null && !row.name.EndsWith("(Clone)")) row = row.parent;
			string own = texts(button.transform);
			return own != "" || row == null || row.GetComponent<SELTAVEL.Window>() != null || row.GetComponentsInChildren<MH_InteractableUI>().Length > 1 ? own : texts(row);
		}

		/// <summary>The control of that name that the screen shows and the pointer reaches now (a button, text field, slider or toggle), or null.</summary>
		public static Component Get_Control(string name) => ((Component)Get_Button(name) ?? get_Settable(name)) is Component control && !get_IsBlocked(control) ? control : null;

		/// <summary>The shown slider or toggle of that name that "set" works, or null.</summary>
		static Component get_Settable(string name) => (Component)get_Shown<Selectable>(name) ?? get_Shown<MH_Slider>(name);

		/// <summary>The shown button of that name (the newest when several are).</summary>
		public static MH_InteractableUI Get_Button(string name) => get_Buttons().LastOrDefault(b => b.name == name);

		static MH_InteractableUI[] get_Buttons()
		{
			return UnityEngine.Object.FindObjectsByType<MH_InteractableUI>(FindObjectsSortMode.None)
				.Where(b => b.isActiveAndEnabled && get_IsShown(b)).OrderBy(b => get_Path(b.transform)).ToArray();
		}

		static string get_Path(Transform t) => t.parent == null ? t.name : get_Path(t.parent) + "/" + t.name;
	}
}
