/*
 * A Create-menu asset, "PortfolioApp/StatusColorLibrary", that holds the background and text color
 * pairs used by the portfolio views.
 */
using UnityEngine;

namespace SELTAVEL.PortfolioApp {
	[CreateAssetMenu(menuName = "PortfolioApp/StatusColorLibrary", fileName = "StatusColorLibrary")]
	public class StatusColorLibrary : ScriptableObject {
		/// <summary>
		/// Colors for the progress states of an item.
		/// </summary>
		[SerializeField] public StatusViewColorPair notStarted;
		[SerializeField] public StatusViewColorPair started;
		[SerializeField] public StatusViewColorPair busy;
		[SerializeField] public StatusViewColorPair sent;

		/// <summary>
		/// Result colors ordered from red to greener.
		/// </summary>
		[SerializeField] public StatusViewColorPair resultRed;
		[SerializeField] public StatusViewColorPair resultOrange;
		[SerializeField] public StatusViewColorPair resultYellow;
		[SerializeField] public StatusViewColorPair resultGreen;
		[SerializeField] public StatusViewColorPair resultGreener;
		[SerializeField] public StatusViewColorPair XP;
		[SerializeField] public StatusViewColorPair KD;

		[SerializeField] public StatusViewColorPair Bijlagen;

		/// <summary>
		/// Tag colors; BijlagenView uses TagsBlue for every pill.
		/// </summary>
		[SerializeField] public StatusViewColorPair TagsDefault;
		[SerializeField] public StatusViewColorPair TagsGreen;
		[SerializeField] public StatusViewColorPair TagsBlue;

		/// <summary>
		/// Colors used for reward display.
		/// </summary>
		[SerializeField] public StatusViewColorPair RewardsOrange;
		[SerializeField] public StatusViewColorPair RewardsTurquoise;
	}
}
