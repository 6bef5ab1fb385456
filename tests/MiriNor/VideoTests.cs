/*
 * Checks the video player components against files written to persistent storage: a minimal MP4
 * header built in memory, and a text file that is not a movie. BuildScene wires a
 * SimpleVideoPlayer to an MHVideoPlayer with a raw image, aspect fitter, buttons, bottom bar and
 * named sprites. The tests then play through SimpleVideoPlayer and read the player's private
 * fields by name with Kit.Get to check frame rate, slider range, aspect, time text, icons, loading
 * state and error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiriNor.FilmPlayer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Tests.MiriNor
{
    public class VideoTests
    {
        /// <summary>The header of an MP4 movie (what a player reads to prepare): one video track of the given size, length and frames.</summary>
        private static byte[] Movie(int width, int height, int millis, int frames)
        {
            // Each box is a 4-byte big-endian size that counts its own 8-byte header, then the
            // 4-character type, then its children written one after another.
            byte[] box(string type, params byte[][] content)
            {
                var body = new MemoryStream();
                foreach (byte[] c in content) body.Write(c);
                var all = new MemoryStream();
                all.Write(be(8 + (int)body.Length)); all.Write(Encoding.ASCII.GetBytes(type)); all.Write(body.ToArray());
                return all.ToArray();
            }
            byte[] be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            byte[] zeros(int n) => new byte[n];
            byte[] cat(params byte[][] parts) { var m = new MemoryStream(); foreach (var p in parts) m.Write(p); return m.ToArray(); }

            // Width and height are stored as 16.16 fixed-point values, hence the shift by 16.
            byte[] tkhd = box("tkhd", zeros(76), be(width << 16), be(height << 16));
            // A timescale of 1000 makes the duration count milliseconds, so 4000 gives 4 seconds.
            byte[] mdhd = box("mdhd", zeros(12), be(1000), be(millis), zeros(4));
            // The handler type "vide" marks the track as video.
            byte[] hdlr = box("hdlr", zeros(8), Encoding.ASCII.GetBytes("vide"), zeros(13));
            // The sample count is the frame count; 120 frames over 4 seconds gives the 30 frames a
            // second checked below.
            byte[] stsz = box("stsz", zeros(8), be(frames));
            byte[] trak = box("trak", tkhd, box("mdia", mdhd, hdlr, box("minf", box("stbl", stsz))));
            // The file is an ftyp box followed by a moov box that holds the single track.
            return cat(box("ftyp", Encoding.ASCII.GetBytes("isom"), zeros(4)), box("moov", trak));
        }

        /// <summary>
        /// Set inside BuildScene and shared by both tests.
        /// </summary>
        private SimpleVideoPlayer simple;
        private MHVideoPlayer player;

        private void BuildScene()
        {
            Kit.Fresh();
            UnityHost.BuildScene(() =>
            {
                RectTransform canvas = Ui.Canvas();
                simple = canvas.gameObject.AddComponent<SimpleVideoPlayer>();
                var screen = Kit.Rect("Screen", canvas);
                player = screen.gameObject.AddComponent<MHVideoPlayer>();
                Kit.Set(simple, "mhVideoPlayer", player);
                var image = Ui.Image("Picture", screen, Vector2.zero, new Vector2(400, 300)).gameObject;
                // Ui.Image adds an Image, and Unity allows only one Graphic per GameObject, so it
                // is removed before the RawImage is added.
                UnityEngine.Object.DestroyImmediate(image.GetComponent<Image>());
                var raw = image.AddComponent<RawImage>();
                image.AddComponent<AspectRatioFitter>();
                Kit.Set(player, "rawImage", raw);
                Kit.Set(player, "playPauseButton", Ui.Image("PlayPause", screen, new Vector2(-100, -200), new Vector2(60, 60)).gameObject.AddComponent<Button>());
                Kit.Set(player, "muteButton", Ui.Image("Mute", screen, new Vector2(100, -200), new Vector2(60, 60)).gameObject.AddComponent<Button>());
                Kit.Set(player, "bottomBar", Kit.Rect("BottomBar", screen, new Vector2(400, 80)).gameObject.AddComponent<BottomBar>());
                // Each sprite is named after the field it fills, so the icon checks can compare
                // names.
                foreach (string sprite in new[] { "muteSprite", "unMuteSprite", "pauseSprite", "playSprite" })
                {
                    var s = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                    s.name = sprite;
                    Kit.Set(player, sprite, s);
                }
            });
            // Lets the new components run their first frame before a test starts playing.
            UnityHost.RunFrames(1);
        }

        /// <summary>
        /// Reads the sprite shown on a button by looking the button up by its field name.
        /// </summary>
        private Sprite Icon(string button) => Kit.Get<Button>(player, button).GetComponent<Image>().sprite;

        [Fact]
        public void Video_player_prepares_plays_pauses_seeks_mutes_and_completes()
        {
            BuildScene();
            string file = Path.Combine(Application.persistentDataPath, "lesson.mp4");
            File.WriteAllBytes(file, Movie(320, 240, 4000, 120));              // 4 s at 30 frames a second
            int completed = 0, stopped = 0;
            simple.PlayVideo(file, () => completed++, () => stopped++);
            Assert.True(UnityHost.RunUntil(() => Kit.Get<VideoPlayer>(player, "videoPlayer").isPlaying, 30));
            VideoPlayer video = Kit.Get<VideoPlayer>(player, "videoPlayer");
            Assert.Equal(30, player.VideoFrameRate);
            // The slider range is the movie length in seconds: 4000 ms / 1000.
            Assert.Equal(4f, Kit.Get<Slider>(player, "timeSlider").maxValue, 2);
            // The fitter takes the movie's 320 by 240 size, an aspect of about 1.333.
            Assert.Equal(320f / 240f, Kit.Get<RawImage>(player, "rawImage").GetComponent<AspectRatioFitter>().aspectRatio, 3);

            UnityHost.RunFrames(65);
            Assert.Equal("00:00:01 / 00:00:04", Kit.Get<TextMeshProUGUI>(player, "timeText").text);
            // Pausing stops playback and switches the button to the play icon.
            player.PlayPause();
            Assert.False(video.isPlaying);
            Assert.Equal("playSprite", Icon("playPauseButton").name);
            player.MuteUnMute();
            Assert.True(Kit.Get<AudioSource>(player, "audioSource").mute);
            Assert.Equal("muteSprite", Icon("muteButton").name);

            Kit.Get<Slider>(player, "timeSlider").value = 3f;                // the user drags the time slider
            // The handler is called directly after the value is set; it shows the loading object
            // and seeks to 3 seconds.
            player.OnFrameSliderChange();
            Assert.True(Kit.Get<GameObject>(player, "loadingObject").activeSelf);
            Assert.Equal(3.0, video.time, 1);
            UnityHost.RunFrames(70);                                       // settles and carries on as it was (paused)
            Assert.False(Kit.Get<GameObject>(player, "loadingObject").activeSelf);
            player.Play();
            // From 3 seconds the last second finishes within 90 frames, calling the completion
            // callback once and the stop callback not at all.
            Assert.True(UnityHost.RunUntil(() => completed == 1, 90));
            Assert.Equal(0, stopped);

            player.UserBackClick();                                         // back button stops the player
            Assert.Equal(1, stopped);
            // Stopping also hides the SimpleVideoPlayer's object.
            Assert.False(simple.gameObject.activeSelf);
        }

        [Fact]
        public void Video_player_shows_the_error_of_a_movie_it_cannot_play()
        {
            BuildScene();
            string file = Path.Combine(Application.persistentDataPath, "broken.mp4");
            File.WriteAllText(file, "not a movie");
            bool loaded = false;
            // A file that cannot be read never raises OnLoadComplete, and the error text names the
            // file.
            player.OnLoadComplete += _ => loaded = true;
            simple.PlayVideo(file);
            UnityHost.RunFrames(10);
            Assert.False(loaded);
            Assert.Contains("broken.mp4", Kit.Get<TextMeshProUGUI>(player, "errorText").text);
        }
    }
}
