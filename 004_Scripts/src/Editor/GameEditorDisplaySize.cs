/*
 * Declares an empty class in this editor namespace; it has no members.
 */
namespace MiriNor.Editor
{
	public class GameEditorDisplaySize {}
}
