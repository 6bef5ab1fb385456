// Stand-in for Unity: Gizmos (editor debug drawing). Nothing is drawn here; the colour and matrix are kept for the calls.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		/// <summary>Draws nothing (no scene view here).</summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		/// <summary>Draws nothing (no scene view here).</summary>
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		/// <summary>Draws nothing (no scene view here).</summary>
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
