// Stand-in for Unity: GUIUtility.systemCopyBuffer, the clipboard. Here it is the player's own clipboard (kept in memory),
// so what is copied can be read back; the host's system clipboard is not touched.
namespace UnityEngine
{
	public static class GUIUtility
	{
		private static string copyBuffer = "";

		public static string systemCopyBuffer
		{
			get => copyBuffer;
			set => copyBuffer = value ?? "";
		}
	}
}
