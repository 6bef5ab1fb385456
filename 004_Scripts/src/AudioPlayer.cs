/*
 * Wraps an AudioSource whose volume is the player's own Volume times the level AudioManager gives
 * its channel, and pools these players. The static methods walk every tracked instance from
 * TrackInstances, either to find an idle player or to rescale volumes after a settings change. The
 * AudioSource is fetched or added lazily, so each member that touches it first calls
 * do_MakeSureHasAudioSource.
 */
using UnityEngine;

namespace MiriNor
{
    public class AudioPlayer : TrackInstances<AudioPlayer>
    {
        
        public AudioChannelType Channel
        {
            get => channel;
            set
            {
                channel = value;
                do_UpdateVolume();
            }
        }

        public float Volume
        {
            get => volume;
            set
            {
                volume = value;
                do_UpdateVolume();
            }
        }

        public AudioSource Source
        {
            get
            {
                do_MakeSureHasAudioSource();
                return audioSource;
            }
        }
        

        [SerializeField] private bool canBeRecycled = true;
        [SerializeField] private float volume = 1f;
        [SerializeField] private AudioChannelType channel;

        private AudioSource audioSource;


        /// <summary>
        /// A player is free for reuse only if recycling is allowed and its source is not currently
        /// playing.
        /// </summary>
        public bool Get_CanBeRecycled()
        {
            if (canBeRecycled == false)
                return false;
            
            do_MakeSureHasAudioSource();
            
            return !audioSource.isPlaying;
        }
        

        public void Do_PlayClip(AudioClip clip, float pitch = 1f, bool loop = false)
        {
            do_MakeSureHasAudioSource();
            
            // The volume is refreshed before playing so a reused player picks up the current
            // channel and master levels.
            do_UpdateVolume();
            
            audioSource.clip = clip;
            audioSource.pitch = pitch;
            audioSource.loop = loop;
            
            audioSource.Play();
        }
        
        public void Do_StopClip()
        {
            do_MakeSureHasAudioSource();
            
            audioSource.Stop();
        }

        public void Do_Destroy()
        {
            Destroy(gameObject);
        }
        
        
        private void do_UpdateVolume()
        {
            float channelVolume = AudioManager.Get_ChannelVolume(channel);
            
            do_UpdateVolume(channelVolume);
        }

        private void do_UpdateVolume(float channelVolume)
        {
            do_MakeSureHasAudioSource();

            // The final level multiplies the per-clip volume by the channel level, for example 0.5
            // * 0.4 = 0.2.
            audioSource.volume = volume * channelVolume;
        }
        
        private void do_MakeSureHasAudioSource()
        {
            if (audioSource != null)
                return;
            
            audioSource = GetComponent<AudioSource>();

            if (audioSource != null)
                return;
            
            // A newly added source is forced to 2D with centered panning. An existing source keeps
            // its own settings.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 0f;
            audioSource.panStereo = 0f;
        }



        /// <summary>
        /// If no tracked player is free, a new GameObject with an AudioPlayer is created, and it
        /// has recycling enabled by default.
        /// </summary>
        public static AudioPlayer Get_AudioPlayer()
        {
            foreach (var player in _instanceList)
            {
                if (player.Get_CanBeRecycled())
                    return player;
            }

            var playerObject = new GameObject("[AudioPlayer]");
            return playerObject.AddComponent<AudioPlayer>();
        }

        /// <summary>
        /// Applies a precomputed channel level to matching players only and leaves other channels
        /// untouched.
        /// </summary>
        public static void Do_UpdateVolume(AudioChannelType channel, float channelVolume)
        {
            foreach (var player in _instanceList)
            {
                if (player.channel != channel)
                    continue;
                
                player.do_UpdateVolume(channelVolume);
            }
        }
        
        public static void Do_UpdateVolume()
        {
            foreach (var player in _instanceList)
            {
                player.do_UpdateVolume();
            }
        }
    }
}
