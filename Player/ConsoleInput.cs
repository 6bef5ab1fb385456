using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using MiriNor;
using UnityEngine;
using SELTAVEL;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
	/// <summary>The console's hand on the screen, since a console has no pointer: "buttons" lists the buttons shown,
	/// "press N" (or "press name") presses one (the pointer events go to the button itself), "send object method [text]" sends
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
			{
				string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0) continue;
				switch (parts[0])
				{
					case "buttons":
						MH_Button[] shown = get_Buttons();
						for (int i = 0; i < shown.Length; i++) Console.WriteLine($"  {i}: {get_Path(shown[i].transform)}");
						break;
					case "press":
						MH_Button[] buttons = get_Buttons();
						string which = parts.Length > 1 ? parts[1] : "";
						MH_Button button = int.TryParse(which, out int index) && index >= 0 && index < buttons.Length ? buttons[index]
							: buttons.FirstOrDefault(b => b.name == which);
						if (button == null) { Console.WriteLine("No such button; type 'buttons'"); break; }
						Do_Press(button);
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
						Console.WriteLine("Commands: buttons, press <number|name>, send <object> <method> [text], quit");
						break;
				}
			}
		}

		/// <summary>Presses and releases the pointer on a button: the scenes' UI has no layout here, so the events go to the button itself.</summary>
		public static void Do_Press(MH_Button button)
		{
			var pointer = new PointerEventData(EventSystem.current) { position = PointerHost.Get_ScreenPosition(button.gameObject) };
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerClickHandler);
		}

		/// <summary>The shown button of that name (the newest when several are).</summary>
		public static MH_Button Get_Button(string name) => get_Buttons().LastOrDefault(b => b.name == name);

		static MH_Button[] get_Buttons()
		{
			return UnityEngine.Object.FindObjectsByType<MH_Button>(FindObjectsSortMode.None)
				.Where(b => b.isActiveAndEnabled).OrderBy(b => get_Path(b.transform)).ToArray();
		}

		static string get_Path(Transform t) => t.parent == null ? t.name : get_Path(t.parent) + "/" + t.name;
	}
}
