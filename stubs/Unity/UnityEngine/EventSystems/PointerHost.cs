// Stand-in for Unity: the host's hand on the mouse. It moves and presses Mouse.current and runs frames, so the
// EventSystem raycasts and sends the pointer events as a user's pointer would (covered, disabled or non-raycast UI is honoured).
//
// Host API:
//   PointerHost.Get_ScreenPosition(GameObject go)       centre of a UI element (RectTransform) or of a 3D object's collider/renderer on screen
//   PointerHost.Do_Press(GameObject go | Vector2 point)  moves the mouse there, presses the left button, runs one frame
//   PointerHost.Do_Release()                             releases the left button where the mouse is, runs one frame
//   PointerHost.Do_Click(GameObject go | Vector2 point)  press + release at the same place (two frames)
//   PointerHost.Do_Drag(GameObject from | Vector2 from, Vector2 to, int steps = 5)  press, move in steps (a frame each), release
//   PointerHost.Do_MoveTo(Vector2 point) moves the mouse (hover enter/exit), runs one frame
//   PointerHost.Do_Scroll(Vector2 point, float notches)  scrolls the wheel over a point for one frame
// An EventSystem is added to the scene when there is none (as every Unity scene with UI has one).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
	public static class PointerHost
	{
		public static Vector2 Get_ScreenPosition(GameObject go)
		{
			if (go == null)
				throw new ArgumentNullException(nameof(go));
			if (go.transform is RectTransform rectTransform)
			{
				Canvas canvas = go.GetComponentInParent<Canvas>();
				Camera camera = canvas == null ? null : canvas.rootCanvas.Get_EventCamera();
				Vector3 centre = rectTransform.TransformPoint(rectTransform.rect.center);
				return RectTransformUtility.WorldToScreenPoint(camera, centre);
			}
			Vector3 world = go.transform.position;
			Collider collider = go.GetComponentInChildren<Collider>();
			Renderer renderer = go.GetComponentInChildren<Renderer>();
			if (collider != null)
				world = collider.bounds.center;
			else if (renderer != null)
				world = renderer.bounds.center;
			Camera main = Camera.main;
			if (main == null)
				throw new InvalidOperationException("No main camera to see " + go.name);
			return main.WorldToScreenPoint(world);
		}

		public static void Do_MoveTo(Vector2 point)
		{
			ensure_EventSystem();
			Mouse.current.Do_SetPosition(point);
			UnityHost.RunFrames(1);
		}

		public static void Do_Press(GameObject go) => Do_Press(Get_ScreenPosition(go));

		public static void Do_Press(Vector2 point)
		{
			ensure_EventSystem();
			Mouse.current.Do_SetPosition(point);
			Mouse.current.leftButton.Do_SetPressed(true);
			UnityHost.RunFrames(1);
		}

		public static void Do_Release()
		{
			ensure_EventSystem();
			Mouse.current.leftButton.Do_SetPressed(false);
			UnityHost.RunFrames(1);
		}

		public static void Do_Click(GameObject go) => Do_Click(Get_ScreenPosition(go));

		public static void Do_Click(Vector2 point)
		{
			Do_Press(point);
			Do_Release();
		}

		public static void Do_Drag(GameObject from, Vector2 to, int steps = 5) => Do_Drag(Get_ScreenPosition(from), to, steps);

		public static void Do_Drag(Vector2 from, Vector2 to, int steps = 5)
		{
			Do_Press(from);
			steps = Math.Max(1, steps);
			for (int i = 1; i <= steps; i++)
				Do_MoveTo(Vector2.Lerp(from, to, (float)i / steps));
			Do_Release();
		}

		public static void Do_Scroll(Vector2 point, float notches)
		{
			ensure_EventSystem();
			Mouse.current.Do_SetPosition(point);
			Mouse.current.Do_Scroll(new Vector2(0f, notches));
			UnityHost.RunFrames(1);
		}

		private static void ensure_EventSystem()
		{
			if (EventSystem.current == null)
				new GameObject("EventSystem").AddComponent<EventSystem>();
		}
	}
}
