/*
 * Background music player over one AudioSource and a list of clips. Output volume is the Music
 * channel level, kept current through an AudioManager subscription, multiplied by a fade factor
 * and a per-instance multiplier. Do_FadeOut records the clip and playback time in static fields
 * before stopping, and Do_FadeInCheck resumes from them. The clip index is also kept in
 * PlayerPrefs across sessions.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class MusicManager : Singleton<MusicManager>
    {
        private const string savedClipKey = "music_clip";

        [SerializeField] private AudioSource audioSource = null;
        [SerializeField] private AudioClip[] musicClips = null;
        [SerializeField] private bool autoPlay = false;
        [SerializeField] private float volumeMultiplier = 1.0f;

        private float fadeVolume = 1.0f;
        private float channelVolume = 1.0f;

        private bool isPlaying = false;
        private int currentClip = 0;
        /// <summary>
        /// These are static, so the resume point outlives any single instance.
        /// </summary>
        private static int endOfDayClip = 0;
        private static float endOfDayTime = 0.0f;

        protected override void Awake()
        {
            base.Awake();

            // Seeds the resume clip with the last index passed to Do_PlayClip in an earlier
            // session; endOfDayTime is not saved and starts at 0.
            endOfDayClip = PlayerPrefs.GetInt(savedClipKey, 0);

            AudioManager.Do_SubscribeToVolumeChange(AudioManager.Channel.Music, on_VolumeChange);
            channelVolume = AudioManager.Get_Volume(AudioManager.Channel.Music);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AudioManager.Do_UnsubscribeToVolumeChange(AudioManager.Channel.Music, on_VolumeChange);
        }

        public bool Get_IsPlaying()
        {
            return isPlaying;
        }

        /// <summary>
        /// Saves the index even when it is out of range. An invalid index such as -1 or
        /// musicClips.Length stops playback and sets currentClip to -1.
        /// </summary>
        public void Do_PlayClip(int index)
        {
            PlayerPrefs.SetInt(savedClipKey, index);

            if (index < 0 || index >= musicClips.Length) {
                currentClip = -1;
                do_SetPlaying(false);
                return;
            }

            currentClip = index;
            audioSource.clip = musicClips[currentClip];
            do_SetPlaying(true);
        }

        /// <summary>
        /// Pauses the source but leaves isPlaying true.
        /// </summary>
        public void Do_Pause()
        {
            if (!isPlaying)
                return;

            audioSource.Pause();
        }

        /// <summary>
        /// Advances one clip. After the last clip the index is out of range, so playback stops, and
        /// the next call starts again at clip 0.
        /// </summary>
        public void Do_PlayNextClip()
        {
            if (!Get_IsPlaying()) {
                Do_PlayClip(0);
                return;
            }

            Do_PlayClip(currentClip + 1);
        }

        public async void Do_FadeOut(float time, AwaitableCancelToken cancelToken = null)
        {
            if (!isPlaying)
                return;

            // Ramps fadeVolume from its current value to 0 in unscaled time, so the fade still
            // runs when time scale is 0. fadeVolume stays at 0 afterwards.
            await Awaitables.Do_FloatLerp(f => {
                fadeVolume = f;
                do_SetVolume();
            }, fadeVolume, 0.0f, time, EaseType.Smooth, CalculateType.Unscaled, cancelToken);

            endOfDayClip = currentClip;
            endOfDayTime = audioSource.time;
            do_SetPlaying(false);
        }

        public async void Do_FadeInCheck(float time, AwaitableCancelToken cancelToken = null)
        {
            Do_PlayClip(endOfDayClip);
            
            if (!Get_IsPlaying())
                return;

            // Restores the recorded position before fading in from 0 to 1.
            audioSource.time = endOfDayTime;

            await Awaitables.Do_FloatLerp(f => {
                fadeVolume = f;
                do_SetVolume();
            }, 0.0f, 1.0f, time, EaseType.Smooth, CalculateType.Unscaled, cancelToken);
        }

        private void do_SetPlaying(bool isPlaying)
        {
            this.isPlaying = isPlaying;

            if (!isPlaying) {
                audioSource.Stop();
                return;
            }

            audioSource.Play();
            do_SetVolume();
        }

        private void do_SetVolume()
        {
            if (audioSource == null)
                return;

            // For example, channel 0.8, fade 0.5 and multiplier 1 give 0.4.
            audioSource.volume = channelVolume * fadeVolume * volumeMultiplier;
        }

        private void on_VolumeChange(float channelVolume)
        {
            this.channelVolume = channelVolume;
            do_SetVolume();
        }
    }
}
