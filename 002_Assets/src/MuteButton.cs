/*
 * Toggles the master audio channel between volume 0 and full volume 1, and swaps the icon to
 * match. On Start it counts as muted only when the stored master volume is exactly 0.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL{
	// ########################################## INSTANCE
	public class MuteButton : MonoBehaviour{
		#region VARIABLES
		[SerializeField] private MH_Button button = null;
		[SerializeField] private Image iconImage = null;
		[SerializeField] private Sprite unmutedSprite = null;
		[SerializeField] private Sprite mutedSprite = null;

		bool isMuted = false;
		#endregion

		#region UNITY_CALLS
		private void Start(){
			button.onInteracted.AddListener(do_ToggleMuted);
			isMuted = AudioManager.Get_Volume(AudioManager.Channel.Master) == 0;
			iconImage.sprite = isMuted ? mutedSprite : unmutedSprite;
		}
		#endregion

		#region DO_CALLS
		private void do_ToggleMuted(){
			do_SetMuted(!isMuted);
		}

		private void do_SetMuted(bool isMuted){
			this.isMuted = isMuted;

			// Update mute state and icon
			iconImage.sprite = isMuted ? mutedSprite : unmutedSprite;
			// Unmuting always sets volume 1, so a previous partial level such as 0.5 is not
			// restored.
			AudioManager.Do_SetVolume(AudioManager.Channel.Master, isMuted ? 0 : 1);
		}
		#endregion
	}
}
