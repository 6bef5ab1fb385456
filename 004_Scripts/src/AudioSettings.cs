/*
 * Drives an audio options screen. Each listing's slider and toggle write straight into
 * AudioManager, and while a slider is dragged, that listing's preview clip plays through one
 * assigned AudioPlayer. Awake subscribes the handlers first and then loads the saved values into
 * the controls. A selected toggle means unmuted, so values are inverted on the way in and out. A
 * volume slider accepts input only while both its channel and the master are unmuted.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace MiriNor
{
    public class AudioSettings : MonoBehaviour
    {
        [SerializeField] private MH_Button resetButton;
        [SerializeField] private AudioSettingsListing masterListing;
        [SerializeField] private AudioSettingsListing[] channelListings;
        
        [SerializeField] private AudioPlayer audioPlayer;

        private Coroutine previewRoutine;
        
        
        private void Awake()
        {
            do_Subscribe();
            do_SetValues();
        }


        private void do_Subscribe()
        {
            masterListing.VolumeSlider.onStartedSliding.AddListener(on_StartSlidingMaster);
            masterListing.VolumeSlider.onStoppedSliding.AddListener(on_StoppedSliding);
            masterListing.VolumeSlider.onSlideValue.AddListener(on_VolumeChangedMaster);
            masterListing.MutedToggle.onToggled.AddListener(on_MutedChangedMaster);
            
            foreach (var channel in channelListings)
            {
                // Each lambda captures its own listing, because foreach gives a fresh variable per
                // iteration, so every handler reports the listing it belongs to.
                channel.VolumeSlider.onStartedSliding.AddListener((float f) => on_StartSliding(channel, f));
                channel.VolumeSlider.onStoppedSliding.AddListener(on_StoppedSliding);
                channel.VolumeSlider.onSlideValue.AddListener((float f) => on_VolumeChanged(channel, f));
                channel.MutedToggle.onToggled.AddListener((bool b) => on_MutedChanged(channel, b));
            }
        }
        
        private void do_SetValues()
        {
            // Sliders show the raw stored volumes, not the effective level, so a muted channel
            // still shows its saved value.
            masterListing.VolumeSlider.Do_SetNormalizedValue(AudioManager.MasterVolume);
            masterListing.VolumeSlider.Do_SetInputEnabled(!AudioManager.MasterMuted);
            masterListing.MutedToggle.Do_SetSelected(!AudioManager.MasterMuted);
            
            foreach (var channel in channelListings)
            {
                channel.VolumeSlider.Do_SetNormalizedValue(AudioManager.Get_ChannelVolumeRaw(channel.ChannelType));
                channel.VolumeSlider.Do_SetInputEnabled(!AudioManager.MasterMuted && !AudioManager.Get_ChannelMutedRaw(channel.ChannelType));
                channel.MutedToggle.Do_SetSelected(!AudioManager.Get_ChannelMutedRaw(channel.ChannelType));
            }
        }
        
        private System.Collections.IEnumerator routine_PlayPreview(AudioSettingsListing listing)
        {
            if (listing.ChannelClip == null)
                yield break;
            
            // Looping clips are started once and left to the source. Other clips replay after
            // their length plus half a second, for example every 2.5 s for a 2 s clip, until the
            // routine is stopped.
            if (listing.LoopClip)
            {
                audioPlayer.Do_PlayClip(listing.ChannelClip, 1f, true);
                yield break;
            }

            float clipLenght = listing.ChannelClip.length;
            
            var wait = new WaitForSeconds(clipLenght + 0.5f);
            
            while (true)
            {
                audioPlayer.Do_PlayClip(listing.ChannelClip);
                
                yield return wait;
            }
        }

        private void do_PlayPreview(AudioSettingsListing listing)
        {
            // Stopping first means only one preview routine and clip run at a time.
            do_StopPreview();

            // The channel is set before playback, so the preview is heard at that channel's
            // current level and follows the slider as it moves.
            audioPlayer.Channel = listing.ChannelType;
            previewRoutine = StartCoroutine(routine_PlayPreview(listing));
        }

        private void do_StopPreview()
        {
            if (previewRoutine != null)
                StopCoroutine(previewRoutine);
            
            audioPlayer.Do_StopClip();
        }

        private void on_StoppedSliding(float volume)
        {
            do_StopPreview();
        }

        private void on_StartSlidingMaster(float volume)
        {
            do_PlayPreview(masterListing);
        }

        private void on_VolumeChangedMaster(float volume)
        {
            AudioManager.MasterVolume = volume;
        }

        /// <summary>
        /// Each channel slider is re-enabled only if that channel is itself unmuted, so unmuting
        /// the master does not unlock muted channels.
        /// </summary>
        private void on_MutedChangedMaster(bool unmuted)
        {
            AudioManager.MasterMuted = !unmuted;
            
            masterListing.VolumeSlider.Do_SetInputEnabled(unmuted);
            foreach (var channel in channelListings)
                channel.VolumeSlider.Do_SetInputEnabled(unmuted && !AudioManager.Get_ChannelMutedRaw(channel.ChannelType));
        }

        private void on_StartSliding(AudioSettingsListing channel, float volume)
        {
            do_PlayPreview(channel);
        }

        private void on_VolumeChanged(AudioSettingsListing channel, float volume)
        {
            AudioManager.Do_SetVolume(channel.ChannelType, volume);
        }

        private void on_MutedChanged(AudioSettingsListing channel, bool unmuted)
        {
            var channelType = channel.ChannelType;
            
            // Slider input depends on both the channel toggle and the master mute.
            channel.VolumeSlider.Do_SetInputEnabled(unmuted && !AudioManager.MasterMuted);
            
            AudioManager.Do_SetMuted(channelType, !unmuted);
        }
    }
}
