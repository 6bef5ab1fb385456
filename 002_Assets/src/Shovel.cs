/*
 * Pressing this touchable mesh starts tile placement through the GridTilePlacer singleton.
 */
using MiriNor;

namespace SELTAVEL{
	// ########################################## INSTANCE

	public class Shovel : TouchableMesh{
		#region INPUT_CALLS
		public override void Input_OnPressed(){
			Singleton<GridTilePlacer>.Instance.Do_StartPlacing();
		}
		#endregion
	}
}
