/*
 * Holds one audio channel's volume and mute flag. It loads them from PlayerPrefs when constructed,
 * writes them back on every change, and pushes the resulting level to that channel's players
 * through AudioPlayer.
 */
using UnityEngine;

namespace MiriNor
{
    public class AudioChannel
    {
        public AudioChannelType Type => type;

        public float Volume
        {
            get => volume;
            set
            {
                volume = value;
                do_UpdatePlayers();
                PlayerPrefs.SetFloat(get_PrefStringVolume(), volume);
            }
        }
        
        public bool Muted
        {
            get => muted;
            set
            {
                muted = value;
                do_UpdatePlayers();
                PlayerPrefs.SetInt(get_PrefStringMuted(), muted ? 1 : 0);
            }
        }


        private AudioChannelType type;
        private bool muted;
        private float volume = 1f;


        public AudioChannel(AudioChannelType type)
        {
            this.type = type;

            // Keys are the enum name plus a suffix, so a channel named Music reads Music_volume.
            // Missing keys leave the defaults of full volume and unmuted.
            string key = get_PrefStringVolume();
            if (PlayerPrefs.HasKey(key))
                volume = PlayerPrefs.GetFloat(key);
            
            key = get_PrefStringMuted();
            if (PlayerPrefs.HasKey(key))
                muted = PlayerPrefs.GetInt(key) == 1;
        }


        private string get_PrefStringVolume()
        {
            return $"{type}_volume";
        }

        private string get_PrefStringMuted()
        {
            return $"{type}_muted";
        }

        private void do_UpdatePlayers()
        {
            // The effective level is master times channel, for example 0.5 * 0.8 = 0.4. A muted
            // channel sends 0 instead.
            float masterVolume = AudioManager.MasterVolume * volume;
            AudioPlayer.Do_UpdateVolume(type, muted ? 0f : masterVolume);
        }
    }
}
