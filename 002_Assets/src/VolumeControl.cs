/*
 * Links a 0–100 whole-number slider to the master volume, which is stored as 0–1. A button shows
 * or hides the slider, and the icon shows muted when the volume is about 0.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL{
	// ########################################## INSTANCE
	public class VolumeControl : MonoBehaviour{
		#region VARIABLES
		[SerializeField] private MH_Button toggleSliderButton = null;
		[SerializeField] private Image toggleSliderImage = null;
		[SerializeField] private Sprite isMutedSprite = null;
		[SerializeField] private Sprite isUnmutedSprite = null;
		[SerializeField] private Slider volumeSlider = null;
		#endregion

		#region UNITY_CALLS
		private void Awake(){
			volumeSlider.onValueChanged.AddListener(on_SliderValueChanged);
			toggleSliderButton.onInteracted.AddListener(on_ToggleSlider);
		}

		private void Start(){
			volumeSlider.minValue = 0;
			volumeSlider.maxValue = 100;
			volumeSlider.wholeNumbers = true;
			// Sets the value without notifying, so loading the stored volume does not write it
			// back through on_SliderValueChanged.
			volumeSlider.SetValueWithoutNotify(AudioManager.Get_Volume(AudioManager.Channel.Master) * 100f);

			do_SetIcon();
		}
		#endregion

		#region BUTTON_CALLS
		private void on_ToggleSlider(){
			volumeSlider.gameObject.SetActive(!volumeSlider.gameObject.activeSelf);
		}
		#endregion

		#region SLIDER_CALLS
		private void on_SliderValueChanged(float f){
			// Uses normalizedValue rather than the raw argument. With a range of 0–100, a slider
			// value of 35 stores 0.35.
			AudioManager.Do_SetVolume(AudioManager.Channel.Master, volumeSlider.normalizedValue);
			
			do_SetIcon();
		}
		#endregion
		
		#region DO_CALLS
		private void do_SetIcon(){
			// Reads the stored volume back instead of the slider, so the icon reflects what
			// AudioManager actually holds.
			toggleSliderImage.sprite = Mathf.Approximately(AudioManager.Get_Volume(AudioManager.Channel.Master), 0f) ? isMutedSprite : isUnmutedSprite;
		}
		#endregion
	}
}
