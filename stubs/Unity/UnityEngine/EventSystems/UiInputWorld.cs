// Stand-in for Unity: what UnityHost.Reset clears of the UI, input and addressables stand-ins (input state, the asset
// registry and pending canvas rebuilds), so that a fresh world starts with nothing pressed and nothing queued.
namespace UnityEngine.EventSystems
{
	internal static class UiInputWorld
	{
		internal static void Reset()
		{
			InputSystem.LowLevel.InputState.Do_Reset();
			AddressableAssets.Addressables.ClearRegistry();
			UI.CanvasUpdateRegistry.Clear();
			Canvas.Clear();
		}
	}
}
