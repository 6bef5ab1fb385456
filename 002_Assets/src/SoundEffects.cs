/*
 * Plays a sound effect by type on the SFX channel, looking up its clip, volume and pitch first.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class SoundEffects : MiriNor.Singleton<SoundEffects>
    {
        [SerializeField] private AudioClip sfxBuild;
        [SerializeField] private AudioClip sfxMouseClick;
        [SerializeField] private AudioClip sfxCutGrass;
        [SerializeField] private AudioClip sfxMoneyInc;
        [SerializeField] private AudioClip sfxMoneyExp;

        public enum Type
        {
            Build,
            MouseClick,
            CutGrass,
            MoneyInc, MoneyExp
        }

        public void Do_PlaySFX(Type type)
        {
            // Nothing plays when the lookup fails.
            if (!get_Clip(type, out AudioClip clip, out float volume, out float pitch)) return;
            AudioManager.Do_Play(clip, AudioManager.Channel.SFX, volume, pitch);
        }

        private bool get_Clip(Type type, out AudioClip clip, out float volume, out float pitch)
        {
            // Defaults are set first so that every path, including the error path, assigns all out
            // parameters; volume stays 1 for every type.
            volume = 1;
            pitch = 1;

            switch (type)
            {
                case Type.Build:
                    clip = sfxBuild;
                    break;
                case Type.MouseClick:
                    clip = sfxMouseClick;
                    // Pitch varies randomly between 0.9 and 1.1 for every type except Build, which
                    // keeps a pitch of 1.
                    pitch = Random.Range(0.9f, 1.1f);
                    break;
                case Type.CutGrass:
                    clip = sfxCutGrass;
                    pitch = Random.Range(0.9f, 1.1f);
                    break;
                case Type.MoneyInc:
                    clip = sfxMoneyInc;
                    pitch = Random.Range(0.9f, 1.1f);
                    break;
                case Type.MoneyExp:
                    clip = sfxMoneyExp;
                    pitch = Random.Range(0.9f, 1.1f);
                    break;
                // Reached only for values outside the enum, such as a cast integer; it logs the
                // value and returns false.
                default:
                    Debug.LogError(type);
                    clip = null;
                    return false;
            }

            return true;
        }
    }
}
