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

namespace UnityEditor.Events
{
	/// <summary> The editor's hand on an event in a scene or prefab: a call that is kept with it (the start builds scenes and prefabs in code). </summary>
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call)
			=> unityEvent.persistentCalls.Add(new UnityEngine.Events.UnityEventBase.PersistentCall { target = (UnityEngine.Object)call.Target, methodName = call.Method.Name });
	}
}
