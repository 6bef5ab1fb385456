/*
 * Exercises the sound layer: SoundEffect playback through pooled AudioPlayer objects, and the
 * master and per-channel volume and mute settings that scale sources and persist to PlayerPrefs.
 * It also covers awaiting a clip, and settings rows whose slider and toggle drive those values.
 * The volume and mute settings are static and stored in PlayerPrefs, so each test calls Restore at
 * its start and end to leave full, unmuted volume for the next one.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.MiriNor
{
    public class AudioTests
    {
        private static void Restore()
        {
            AudioManager.MasterVolume = 1f;
            AudioManager.MasterMuted = false;
            AudioManager.Do_SetVolume(AudioChannelType.Effects, 1f);
            AudioManager.Do_SetMuted(AudioChannelType.Effects, false);
        }

        [Fact]
        public void SoundEffect_plays_on_a_pooled_player_with_channel_volume()
        {
            Kit.Fresh();
            Restore();
            // The clip lasts 0.1 s, so the 20 frames run later are enough for both pooled players
            // to stop.
            var clip = AudioClip.Create("click", 4410, 1, 44100, false);          // a tenth of a second
            var effect = new SoundEffect { audioClip = clip, volume = 0.5f, pitchRange = new Vector2(0.9f, 1.1f) };
            effect.Do_Play();
            AudioPlayer player = AudioPlayer.Get_Instance(0);
            Assert.Equal("[AudioPlayer]", player.name);
            Assert.True(player.Source.isPlaying);
            Assert.Same(clip, player.Source.clip);
            Assert.InRange(player.Source.pitch, 0.9f, 1.1f);
            // With master and channel both at 1, the source volume is just the effect's own 0.5.
            Assert.Equal(0.5f, player.Source.volume, 3);

            effect.Do_Play();                                                       // the first is busy: a second player
            Assert.Equal(2, AudioPlayer.Get_InstanceCount());
            UnityHost.RunFrames(20);
            effect.Do_Play();                                                       // both finished: reused
            Assert.Equal(2, AudioPlayer.Get_InstanceCount());

            AudioManager.Do_SetVolume(AudioChannelType.Effects, 0.4f);
            AudioManager.MasterVolume = 0.5f;
            // The source volume is master times effect times channel: 0.5 × 0.5 × 0.4 = 0.1, and
            // the change reaches the player started above.
            Assert.Equal(0.5f * 0.5f * 0.4f, player.Source.volume, 3);
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("Effects_volume"), 3);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("master_volume"), 3);
            AudioManager.Do_SetMuted(AudioChannelType.Effects, true);
            Assert.Equal(0f, player.Source.volume);
            Assert.Equal(1, PlayerPrefs.GetInt("Effects_muted"));
            // Get_ChannelVolume reports the muted result of 0, while Get_ChannelVolumeRaw still
            // returns the stored 0.4.
            Assert.Equal(0f, AudioManager.Get_ChannelVolume(AudioChannelType.Effects));
            Assert.Equal(0.4f, AudioManager.Get_ChannelVolumeRaw(AudioChannelType.Effects), 3);
            AudioManager.MasterMuted = true;
            Assert.Equal(1, PlayerPrefs.GetInt("master_muted"));
            // Master mute also silences a channel this test never touched, such as Soundtrack.
            Assert.Equal(0f, AudioManager.Get_ChannelVolume(AudioChannelType.Soundtrack));

            bool finished = false;
            // The async local sets finished only after the await completes, so the frame stepping
            // below shows when the clip ends.
            async void playAsync() { await AudioManager.Do_PlayClipAsync(clip, AudioChannelType.Ambience); finished = true; }
            playAsync();
            UnityHost.RunFrames(2);
            // Two frames are well under the clip's 0.1 s, so the await must still be pending.
            Assert.False(finished);
            Assert.True(UnityHost.RunUntil(() => finished, 20));
            Restore();
        }

        /// <summary>
        /// Builds one settings row with a 400 wide slider rail at x −100 and a mute toggle at x
        /// 300, then wires the listing's fields through Kit.Set.
        /// </summary>
        private static AudioSettingsListing Row(string name, Transform canvas, float y, AudioChannelType type, AudioClip clip)
        {
            var row = Kit.Rect(name, canvas, new Vector2(800, 60));
            row.anchoredPosition = new Vector2(0, y);
            var listing = row.gameObject.AddComponent<AudioSettingsListing>();
            Image rail = Ui.Image("rail", row, new Vector2(-100, 0), new Vector2(400, 40));
            MH_Slider slider = Ui.Slider(rail);
            Image box = Ui.Image("mute", row, new Vector2(300, 0), new Vector2(60, 60));
            var toggle = box.gameObject.AddComponent<MH_Toggle>();
            Kit.Set(listing, "channelType", type);
            Kit.Set(listing, "channelClip", clip);
            Kit.Set(listing, "volumeSlider", slider);
            Kit.Set(listing, "mutedToggle", toggle);
            return listing;
        }

        [Fact]
        public void Audio_settings_rows_set_volume_preview_and_mute()
        {
            Kit.Fresh();
            Restore();
            var clip = AudioClip.Create("preview", 44100, 1, 44100, false);
            AudioSettingsListing master = null, effects = null;
            AudioPlayer previewPlayer = null;
            UnityHost.BuildScene(() =>
            {
                RectTransform canvas = Ui.Canvas();
                master = Row("Master", canvas, 100, AudioChannelType.Effects, clip);
                effects = Row("Effects", canvas, -100, AudioChannelType.Effects, clip);
                var settings = canvas.gameObject.AddComponent<AudioSettings>();
                previewPlayer = new GameObject("Preview").AddComponent<AudioPlayer>();
                Kit.Set(settings, "masterListing", master);
                Kit.Set(settings, "channelListings", new[] { effects });
                Kit.Set(settings, "audioPlayer", previewPlayer);
            });
            // With Effects unmuted, its mute toggle starts selected, and the fill is full because
            // the channel volume is 1.
            Assert.True(effects.MutedToggle.IsSelected);
            Assert.Equal(1f, Kit.Get<Image>(effects.VolumeSlider, "fillImage").fillAmount);

            GameObject rail = effects.VolumeSlider.gameObject;
            Vector2 centre = PointerHost.Get_ScreenPosition(rail);
            // The rail is 400 wide and centred on this point, so 120 left of centre is 80 from its
            // left edge: 80 / 400 = 0.2.
            PointerHost.Do_Press(centre + new Vector2(-120, 0));
            UnityHost.RunFrames(3);
            Assert.True(previewPlayer.Source.isPlaying);                            // preview while sliding
            Assert.Same(clip, previewPlayer.Source.clip);
            Assert.Equal(0.2f, AudioManager.Get_ChannelVolumeRaw(AudioChannelType.Effects), 2);
            PointerHost.Do_Release();
            UnityHost.RunFrames(1);
            // Releasing stops the preview, and the 0.2 is then found stored under Effects_volume.
            Assert.False(previewPlayer.Source.isPlaying);
            Assert.Equal(0.2f, PlayerPrefs.GetFloat("Effects_volume"), 2);

            // A click at the centre of the master rail gives 0.5, which the test expects to land
            // in MasterVolume.
            PointerHost.Do_Click(master.VolumeSlider.gameObject);
            UnityHost.RunFrames(1);
            Assert.Equal(0.5f, AudioManager.MasterVolume, 2);

            // Clicking the selected toggle deselects it, and that mutes the channel.
            PointerHost.Do_Click(effects.MutedToggle.gameObject);
            UnityHost.RunFrames(20);
            Assert.True(AudioManager.Get_ChannelMutedRaw(AudioChannelType.Effects));
            PointerHost.Do_Drag(centre, centre + new Vector2(150, 0), 5);             // a muted row's slider is disabled
            UnityHost.RunFrames(1);
            // Had the slider taken the drag, it would have ended near 350 / 400 = 0.875; the value
            // stays at 0.2 instead.
            Assert.Equal(0.2f, AudioManager.Get_ChannelVolumeRaw(AudioChannelType.Effects), 2);
            Restore();
        }
    }
}
