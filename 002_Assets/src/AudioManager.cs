/*
 * Global audio settings and a pool of one-shot sound players. Per-channel volumes live in static
 * fields that the static constructor loads once from PlayerPrefs. Do_SetVolume writes them back as
 * whole percentages and pushes the new effective volume to subscribers registered through
 * Do_SubscribeToVolumeChange. The Do_Play overloads take an idle pooled AudioSource from
 * Get_AudioSource and set it up as 2D, placed at a world point, or attached to a transform. Each
 * starts at the channel volume times master, and a later volume change does not touch a clip that
 * is already playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public static class AudioManager
    {
        /// <summary>
        /// NONE to Ambient are 0 to 3 and index channelVolumes; Master (4) is kept separately in
        /// masterVolume.
        /// </summary>
        public enum Channel { NONE = 0, SFX, Music, Ambient, Master }

        /// <summary>
        /// Subscriber list for one channel; Get_ChannelCallback creates at most one per channel.
        /// </summary>
        private class ChannelCallback
        {
            public Channel channel;
            public List<Action<float>> onVolumeChange = new List<Action<float>>();

            /// <summary>
            /// Calls each subscriber in list order with the same volume, skipping null entries.
            /// </summary>
            public void Do_Invoke(float volume) {
                for (int i = 0; i < onVolumeChange.Count; ++i)
                    onVolumeChange[i]?.Invoke(volume);
            }
        }

        /// <summary>
        /// Pool entry pairing an AudioSource with the channel it was last played on.
        /// </summary>
        private class ChannelAudioSource
        {
            public Channel channel;
            public AudioSource audioSource;
        }

        private static float masterVolume;
        /// <summary>
        /// Indexed by (int)Channel for NONE, SFX, Music and Ambient, with values in 0..1.
        /// </summary>
        private static float[] channelVolumes;

        private static List<ChannelCallback> channelCallbacks;
        private static List<ChannelAudioSource> channelAudioSource;

        static AudioManager() {
            // Reads the stored percentage; a missing key gives 100, or 0 for NONE. For example, a
            // stored 75 gives 0.75 and a stored 250 is clamped to 1.
            float Get_Volume(Channel channel) {
                string channelKey = Get_ChannelKey(channel);
                int clampedVolume = PlayerPrefs.HasKey(channelKey) ?
                    PlayerPrefs.GetInt(channelKey) : channel == Channel.NONE ? 0 : 100;
                return Mathf.Clamp01(clampedVolume * 0.01f);
            }

            masterVolume = 1.0f;
            // Defaults sized to four channels, overwritten by the loop below.
            channelVolumes = new float[] { 0, 1, 1, 1 };

            channelCallbacks = new List<ChannelCallback>();
            channelAudioSource = new List<ChannelAudioSource>();

            // Loads each non-master channel, indices 0 to 3, from its own key.
            for (int i = 0; i < channelVolumes.Length; ++i)
                channelVolumes[i] = Get_Volume((Channel)i);

            masterVolume = Get_Volume(Channel.Master);
        }

        /// <summary>
        /// For a mixing channel, returns its own level, multiplied by master unless mastered is
        /// false. For example, Music 0.8 with master 0.5 gives 0.4, or 0.8 unmastered. NONE always
        /// gives 0, and Master ignores mastered.
        /// </summary>
        public static float Get_Volume(Channel channel, bool mastered = true)
        {
            if (channel == Channel.NONE)
                return 0.0f;

            if (channel == Channel.Master)
                return masterVolume;

            float volume = channelVolumes[(int)channel];

            if (mastered)
                volume *= masterVolume;

            return volume;
        }
        /// <summary>
        /// Registers a callback at most once per channel; adding the same delegate again is
        /// ignored. Do_SetVolume calls it with the mastered volume.
        /// </summary>
        public static void Do_SubscribeToVolumeChange(Channel channel, Action<float> onVolumeChange)
        {
            ChannelCallback channelCallback = Get_ChannelCallback(channel);
            if (!channelCallback.onVolumeChange.Contains(onVolumeChange))
                channelCallback.onVolumeChange.Add(onVolumeChange);

        }
        public static void Do_UnsubscribeToVolumeChange(Channel channel, Action<float> onVolumeChange)
        {
            ChannelCallback channelCallback = Get_ChannelCallback(channel);
            if (channelCallback.onVolumeChange.Contains(onVolumeChange))
                channelCallback.onVolumeChange.Remove(onVolumeChange);

        }

        /// <summary>
        /// Plays a non-spatial, non-looping clip detached from any parent. The volume argument is
        /// clamped to 0..1 and scaled by the mastered channel level, and the returned action stops
        /// the pooled source.
        /// </summary>
        public static Action Do_Play(AudioClip clip, Channel channel, float volume = 1.0f, float pitch = 1.0f)
        {
            ChannelAudioSource soundEmmitter = Get_AudioSource();
            soundEmmitter.channel = channel;
            soundEmmitter.audioSource.transform.SetParent(null);
            soundEmmitter.audioSource.spatialBlend = 0;
            soundEmmitter.audioSource.loop = false;
            soundEmmitter.audioSource.clip = clip;
            soundEmmitter.audioSource.volume = Get_Volume(channel) * Mathf.Clamp01(volume);
            soundEmmitter.audioSource.pitch = pitch;
            soundEmmitter.audioSource.playOnAwake = false;
            soundEmmitter.audioSource.Play();

            return () => soundEmmitter.audioSource.Stop();
        }
        /// <summary>
        /// Same as the 2D overload, but fully 3D at a fixed world position.
        /// </summary>
        public static Action Do_Play(AudioClip clip, Channel channel, Vector3 position, float volume = 1.0f, float pitch = 1.0f)
        {
            ChannelAudioSource soundEmmitter = Get_AudioSource();
            soundEmmitter.channel = channel;
            soundEmmitter.audioSource.transform.SetParent(null);
            soundEmmitter.audioSource.transform.position = position;
            soundEmmitter.audioSource.spatialBlend = 1;
            soundEmmitter.audioSource.loop = false;
            soundEmmitter.audioSource.clip = clip;
            soundEmmitter.audioSource.volume = Get_Volume(channel) * Mathf.Clamp01(volume);
            soundEmmitter.audioSource.pitch = pitch;
            soundEmmitter.audioSource.playOnAwake = false;
            soundEmmitter.audioSource.Play();

            return () => soundEmmitter.audioSource.Stop();
        }
        /// <summary>
        /// 3D variant parented to anchor at its origin, so the sound follows the anchor while it
        /// plays.
        /// </summary>
        public static Action Do_Play(AudioClip clip, Channel channel, Transform anchor, float volume = 1.0f, float pitch = 1.0f)
        {
            ChannelAudioSource soundEmmitter = Get_AudioSource();
            soundEmmitter.channel = channel;
            soundEmmitter.audioSource.transform.SetParent(anchor);
            soundEmmitter.audioSource.transform.localPosition = Vector3.zero;
            soundEmmitter.audioSource.spatialBlend = 1;
            soundEmmitter.audioSource.loop = false;
            soundEmmitter.audioSource.clip = clip;
            soundEmmitter.audioSource.volume = Get_Volume(channel) * Mathf.Clamp01(volume);
            soundEmmitter.audioSource.pitch = pitch;
            soundEmmitter.audioSource.playOnAwake = false;
            soundEmmitter.audioSource.Play();

            return () => soundEmmitter.audioSource.Stop();
        }

        /// <summary>
        /// Clamps the level to 0..1 and stores it as a rounded percentage. For example, 0.456 saves
        /// 46, while the in-memory value stays 0.456 until the next load.
        /// </summary>
        public static void Do_SetVolume(Channel channel, float volume)
        {
            if (channel == Channel.NONE)
                return;

            volume = Mathf.Clamp01(volume);
            int clampedVolume = Mathf.RoundToInt(volume * 100);
            string channelKey = Get_ChannelKey(channel);
            PlayerPrefs.SetInt(channelKey, clampedVolume);

            // A master change alters every mixing channel's effective volume, so SFX, Music and
            // Ambient subscribers each receive their new mastered value.
            if (channel == Channel.Master) {
                masterVolume = volume;
                do_InvokeVolumeChange(Channel.SFX, Channel.Music, Channel.Ambient);
            }
            else {
                channelVolumes[(int)channel] = volume;
                do_InvokeVolumeChange(channel);
            }
        }

        /// <summary>
        /// Builds the PlayerPrefs key from the enum name; for example, Channel.Music gives
        /// "Music_volume".
        /// </summary>
        private static string Get_ChannelKey(Channel channel) => $"{channel}_volume";

        private static ChannelCallback Get_ChannelCallback(Channel channel)
        {
            for (int i = 0; i < channelCallbacks.Count; ++i) {
                if (channelCallbacks[i].channel == channel)
                    return channelCallbacks[i];
            }

            ChannelCallback output = new ChannelCallback();
            output.channel = channel;
            channelCallbacks.Add(output);

            return output;
        }

        /// <summary>
        /// Reuses the first pooled source that is not playing. Sources whose GameObject was
        /// destroyed compare equal to null and are removed, and i-- keeps the next entry from being
        /// skipped. If none is free, a new GameObject with an AudioSource joins the pool.
        /// </summary>
        private static ChannelAudioSource Get_AudioSource()
        {
            for (int i = 0; i < channelAudioSource.Count; ++i) {
                if (channelAudioSource[i].audioSource == null) {
                    channelAudioSource.RemoveAt(i--);
                }
                else if (!channelAudioSource[i].audioSource.isPlaying) {
                    return channelAudioSource[i];
                }
            }

            GameObject gameObject = new GameObject($"<<{nameof(AudioSource)}>>");
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();

            ChannelAudioSource output = new ChannelAudioSource();
            output.channel = Channel.NONE;
            output.audioSource = audioSource;
            channelAudioSource.Add(output);

            return output;
        }

        /// <summary>
        /// Notifies only the callback lists whose channel appears in channels, each with that
        /// channel's current mastered volume.
        /// </summary>
        private static void do_InvokeVolumeChange(params Channel[] channels)
        {
            bool get_ContainsChannel(Channel channel)
            {
                for (int i = 0; i < channels.Length; ++i)
                {
                    if (channels[i] == channel)
                        return true;
                }

                return false;
            }

            for (int i = 0; i < channelCallbacks.Count; ++i)
            {
                if (get_ContainsChannel(channelCallbacks[i].channel))
                    channelCallbacks[i].Do_Invoke(Get_Volume(channelCallbacks[i].channel));
            }
        }
    }
}
