/*
 * Static entry point for game audio. It keeps a master volume and mute flag in PlayerPrefs, owns
 * one AudioChannel per AudioChannelType value, and hands out pooled AudioPlayers for clip
 * playback. The static constructor loads the master settings and then builds the channels, so the
 * channel objects exist before any public member runs. Volume changes made here or in AudioChannel
 * flow into AudioPlayer's static update methods, which rescale the live players.
 */
using System;
using UnityEngine;


namespace MiriNor
{
    public static class AudioManager
    {
        public static float MasterVolume
        {
            get => masterVolume;
            set
            {
                masterVolume = value;
                
                PlayerPrefs.SetFloat(masterVolumeKey, value);
                
                // A master change affects every channel, so each player re-reads its own channel
                // level instead of one channel being updated.
                AudioPlayer.Do_UpdateVolume();
            }
        }

        public static bool MasterMuted
        {
            get => masterMuted;
            set
            {
                masterMuted = value;
                
                PlayerPrefs.SetInt(masterMutedKey, value ? 1 : 0);
                
                AudioPlayer.Do_UpdateVolume();
            }
        }

        private const string masterVolumeKey = "master_volume";
        private const string masterMutedKey = "master_muted";

        
        private static float masterVolume = 1;
        private static bool masterMuted = false;
        private static AudioChannel[] audioChannels;
        

        static AudioManager()
        {
            if (PlayerPrefs.HasKey(masterVolumeKey))
                masterVolume = PlayerPrefs.GetFloat(masterVolumeKey);
            
            if (PlayerPrefs.HasKey(masterMutedKey))
                masterMuted = PlayerPrefs.GetInt(masterMutedKey) == 1;

            do_CreateChannels();
        }
        

        /// <summary>
        /// Returns the level a player on this channel should use. It is 0 if the master or the
        /// channel is muted, and otherwise master times channel, for example 0.8 * 0.5 = 0.4.
        /// </summary>
        public static float Get_ChannelVolume(AudioChannelType channel)
        {
            if (masterMuted)
                return 0f;
            
            var audioChannel = get_Channel(channel);

            if (audioChannel.Muted)
                return 0f;
            
            return masterVolume * audioChannel.Volume;
        }
        
        public static float Get_ChannelVolumeRaw(AudioChannelType channel)
        {
            var audioChannel = get_Channel(channel);
            return audioChannel.Volume;
        }
        
        public static bool Get_ChannelMutedRaw(AudioChannelType channel)
        {
            var audioChannel = get_Channel(channel);
            return audioChannel.Muted;
        }

        /// <summary>
        /// After the Volume setter saves, the level is recomputed here with the master mute taken
        /// into account and pushed to the channel's players.
        /// </summary>
        public static void Do_SetVolume(AudioChannelType channel, float volume)
        {
            var audioChannel = get_Channel(channel);
            audioChannel.Volume = volume;
            
            float channelVolume = Get_ChannelVolume(channel);
            AudioPlayer.Do_UpdateVolume(channel, channelVolume);
        }
        
        public static void Do_SetMuted(AudioChannelType channel, bool muted)
        {
            var audioChannel = get_Channel(channel);
            audioChannel.Muted = muted;
            
            float channelVolume = Get_ChannelVolume(channel);
            AudioPlayer.Do_UpdateVolume(channel, channelVolume);
        }

        /// <summary>
        /// Reuses an idle player or creates one, then sets its channel and per-clip volume before
        /// playing so the source's level comes from them.
        /// </summary>
        public static void Do_PlayClip(AudioClip audioClip, AudioChannelType channel, 
            float volume = 1f, float pitch = 1f, bool loop = false)
        {
            var audioPlayer = AudioPlayer.Get_AudioPlayer();

            audioPlayer.Channel = channel;
            audioPlayer.Volume = volume;
            
            audioPlayer.Do_PlayClip(audioClip, pitch, loop);
        }

        public static async Awaitable Do_PlayClipAsync(AudioClip audioClip, AudioChannelType channel, 
            float volume = 1f, float pitch = 1f)
        {
            var audioPlayer = AudioPlayer.Get_AudioPlayer();

            audioPlayer.Channel = channel;
            audioPlayer.Volume = volume;
            
            audioPlayer.Do_PlayClip(audioClip, pitch);

            // The returned Awaitable finishes after the clip's length in seconds.
            await Awaitable.WaitForSecondsAsync(audioClip.length);
        }


        /// <summary>
        /// Linear search over the channel array. Returns null when no channel has the requested
        /// type.
        /// </summary>
        private static AudioChannel get_Channel(AudioChannelType channel)
        {
            foreach (var audioChannel in audioChannels)
                if (audioChannel.Type == channel)
                    return audioChannel;
            
            return null;
        }
        
        private static void do_CreateChannels()
        {
            // Creates one channel per enum name, with channel i built from enum value i, so the
            // types are expected to run from 0 to count-1.
            var channelCount = Enum.GetNames(typeof(AudioChannelType)).Length;
            audioChannels = new AudioChannel[channelCount];

            for (int i = 0; i < channelCount; i++)
            {
                audioChannels[i] = new AudioChannel((AudioChannelType)i);
            }
        }
    }
}
