/*
 * Inspector-configured data for one row of the audio settings screen: the channel it controls, an
 * optional preview clip and whether that clip loops, plus its slider and toggle, all exposed
 * read-only.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MiriNor
{
    public class AudioSettingsListing : MonoBehaviour
    {
        public AudioChannelType ChannelType => channelType;
        public AudioClip ChannelClip => channelClip;
        public bool LoopClip => loopClip;
        public MH_Slider VolumeSlider => volumeSlider;
        public MH_Toggle MutedToggle => mutedToggle;

        
        [SerializeField]
        private AudioChannelType channelType;

        [SerializeField]
        private AudioClip channelClip;
        
        [SerializeField]
        private bool loopClip;

        [SerializeField]
        private MH_Slider volumeSlider;

        [SerializeField]
        private MH_Toggle mutedToggle;
    }
}
