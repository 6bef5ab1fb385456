// Stand-in for Unity's editor assembly: the game imports the UnityEditor namespaces but calls nothing in them outside editor-only code.
namespace UnityEditor
{
	/// <summary> Marks the namespace as present; the editor itself does not exist here. </summary>
	internal static class EditorNamespace { }
}

namespace UnityEditorInternal
{
	internal static class EditorInternalNamespace { }
}
