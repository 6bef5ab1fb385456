/*
 * Tests the Awaitables download calls against a local HTTP server that each test instance starts
 * in its constructor and stops in Dispose. A background thread answers a JSON body, a PNG made
 * from a 3 by 2 texture, a reply delayed by three seconds, and a 404 for any other path. The Await
 * helper runs each download as async void and steps frames until it finishes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiriNor;
using UnityEngine;
using Xunit;

namespace Tests.MiriNor
{
    /// <summary>Awaitables downloads against a loopback HTTP listener started by the test.</summary>
    public class DownloadTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string url;

        [Serializable]
        public class Settings { public string name; public int count; }

        public DownloadTests()
        {
            // Binding port 0 lets the system choose a free port, and the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the process alive once the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose stops the listener, which ends the loop and the
                // thread.
                try { context = listener.GetContext(); } catch { return; }
                string path = context.Request.Url.AbsolutePath;
                byte[] body;
                if (path == "/settings.json") body = Encoding.UTF8.GetBytes("{\"name\":\"stable\",\"count\":3}");
                else if (path == "/image.png") { var t = new Texture2D(3, 2); body = t.EncodeToPNG(); }
                else if (path == "/slow") { Thread.Sleep(3000); body = Encoding.UTF8.GetBytes("late"); }
                else { context.Response.StatusCode = 404; body = Encoding.UTF8.GetBytes("missing"); }
                // Write errors are ignored, such as when a timed-out or cancelled client has
                // already gone.
                try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); } catch { }
            }
        }

        public void Dispose() { listener.Stop(); listener.Close(); }

        /// <summary>
        /// Fails the test if the download has not finished within maxFrames, and otherwise returns
        /// what it produced.
        /// </summary>
        private static T Await<T>(Func<Awaitable<T>> start, int maxFrames = 600)
        {
            T result = default; bool done = false;
            async void run() { result = await start(); done = true; }
            run();
            Assert.True(UnityHost.RunUntil(() => done, maxFrames));
            return result;
        }

        [Fact]
        public void Downloads_text_json_bytes_and_textures()
        {
            Kit.Fresh();
            Assert.Contains("stable", Await(() => Awaitables.Do_Download(url + "settings.json")));
            Settings settings = Await(() => Awaitables.Do_Download<Settings>(url + "settings.json"));
            Assert.Equal("stable", settings.name);
            Assert.Equal(3, settings.count);
            // The JSON body is 27 ASCII characters, so its UTF-8 form is 27 bytes.
            Assert.Equal(27, Await(() => Awaitables.Do_DownloadBytes(url + "settings.json")).Length);
            Texture2D texture = Await(() => Awaitables.Do_DownloadTexture(url + "image.png"));
            Assert.Equal(3, texture.width);
            Assert.Equal(2, texture.height);
        }

        [Fact]
        public void Failed_timed_out_and_cancelled_downloads_give_empty_results()
        {
            Kit.Fresh();
            // A 404 yields an empty string for text, and null for the typed and texture calls.
            Assert.Equal("", Await(() => Awaitables.Do_Download(url + "nothing")));            // 404
            Assert.Null(Await(() => Awaitables.Do_Download<Settings>(url + "nothing")));
            Assert.Null(Await(() => Awaitables.Do_DownloadTexture(url + "nothing")));

            int startFrame = Time.frameCount;
            Assert.Equal("", Await(() => Awaitables.Do_Download(url + "slow", 0.5f)));         // gives up after half a second
            // At 60 frames a second, 0.5 s is 30 frames, and the range allows for the frames the
            // request takes to start and finish.
            Assert.InRange(Time.frameCount - startFrame, 29, 40);
            Assert.Null(Await(() => Awaitables.Do_DownloadBytes(url + "slow", 0.25f)));

            var cancel = new AwaitableCancelToken();
            cancel.Do_Cancel();
            // The token is cancelled before the call, so it must end within 5 frames even though
            // the server waits 3 s and the timeout is 5 s.
            Assert.Null(Await(() => Awaitables.Do_DownloadTexture(url + "slow", 5f, cancel), 5));
        }

        [Fact]
        public void Reads_files_from_streaming_assets()
        {
            // A unique folder name keeps runs from sharing files, and the folder is passed to
            // Kit.Fresh as its second argument, where the file written here is read back by name.
            string streaming = Path.Combine(Path.GetTempPath(), "mirinor-streaming-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(streaming);
            File.WriteAllText(Path.Combine(streaming, "config.json"), "{\"name\":\"local\",\"count\":7}");
            Kit.Fresh(null, streaming);
            Assert.Equal(7, Await(() => Awaitables.Do_DownloadFromStreamingAssets<Settings>("config.json")).count);
            Assert.Equal("", Await(() => Awaitables.Do_DownloadFromStreamingAssets("absent.json")));
            Directory.Delete(streaming, true);
        }
    }
}
