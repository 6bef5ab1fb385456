/*
 * A serializable sound that plays its clip on the Effects channel at a random pitch between
 * pitchRange.x and pitchRange.y. It does nothing when no clip is assigned.
 */
using UnityEngine;

namespace MiriNor
{
    [System.Serializable]
    public class SoundEffect
    {
        public AudioClip audioClip;
        public float volume = 1f;
        public Vector2 pitchRange = Vector2.one;

        public void Do_Play()
        {
            if (audioClip == null)
                return;
            
            var pitch = Random.Range(pitchRange.x, pitchRange.y);
            
            AudioManager.Do_PlayClip(audioClip, AudioChannelType.Effects,
                volume: volume, pitch: pitch, loop: false);
        }
    }
}
