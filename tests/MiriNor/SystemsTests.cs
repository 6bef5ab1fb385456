/*
 * Exercises the path-finding jobs on square, hex and mesh node sets, the UpdateManager's priority
 * ordering, the TextureTools pixel helpers, and the scene, main camera and application event
 * helpers. Searches are awaited from a local async void method while UnityHost pumps frames until
 * they report done, and results are read from the job afterwards. PathFinding.debug is static and
 * is switched back off at the end of the path test, after its stepped search.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.MiriNor
{
    public class SystemsTests
    {

        /// <summary>
        /// Starts the search from an async void local so it runs on the frame loop, pumps up to 300
        /// frames until it finishes, and returns the awaited bool. It also records the managed
        /// thread id where the await resumed and fails if that differs from the test's own thread.
        /// </summary>
        private static bool Run(System.Func<Awaitable<bool>> start)
        {
            bool done = false, result = false;
            int thread = -1;
            async void run() { result = await start(); thread = System.Environment.CurrentManagedThreadId; done = true; }
            run();
            Assert.True(UnityHost.RunUntil(() => done, 300));
            Assert.Equal(System.Environment.CurrentManagedThreadId, thread);      // the search comes back to the main thread
            return result;
        }

        [Fact]
        public void Path_finding_jobs_find_paths_around_walls()
        {
            Kit.Fresh();
            // 5x5 grid with a wall at x = 2 except at the top row
            var nodes = new List<PathNodeSqr>();
            for (int x = 0; x < 5; x++)
                for (int y = 0; y < 5; y++)
                    nodes.Add(new PathNodeSqr(x, y) { isWalkable = x != 2 || y == 4 });
            // Start (0,0) and goal (4,0) lie on opposite sides of the wall, so any path has to
            // climb to the single gap at (2,4).
            var job = new PathFindingJobSqr(new Vector2Int(0, 0), new Vector2Int(4, 0), nodes);
            Assert.True(Run(job.Do_FindPath));
            Assert.True(job.hasFoundPath);
            Vector2Int[] path = job.path.Select(n => n.key).ToArray();
            Assert.Equal(new Vector2Int(4, 0), path[^1]);
            Assert.Contains(new Vector2Int(2, 4), path);
            for (int i = 1; i < path.Length; i++)
                Assert.True(PathNodeSqr.Get_Distance(path[i - 1], path[i]) <= 14);   // one step at a time

            // the same nodes serve a second job
            var again = new PathFindingJobSqr(new Vector2Int(4, 0), new Vector2Int(0, 0), nodes);
            // The reverse search over the same list must still succeed after the first one has run
            // on those node objects.
            Assert.True(Run(again.Do_FindPath));

            // Closing the gap splits the grid in two, so the next search returns false.
            nodes.Single(n => n.key == new Vector2Int(2, 4)).isWalkable = false;
            var blocked = new PathFindingJobSqr(new Vector2Int(0, 0), new Vector2Int(4, 0), nodes);
            Assert.False(Run(blocked.Do_FindPath));
            // A goal outside the 5 by 5 node set also makes the search return false.
            Assert.False(Run(new PathFindingJobSqr(new Vector2Int(0, 0), new Vector2Int(9, 9), nodes).Do_FindPath));

            // Every hex in the area is walkable except the south-east neighbour, which lies on the
            // straight line to the goal two south-east steps away.
            var hexes = new HexVector(0, 0).Get_Area(3, true).Select(h => new PathNodeHex(h) { isWalkable = h != HexVector.southEast }).ToList();
            var hexJob = new PathFindingJobHex(HexVector.zero, HexVector.southEast * 2, hexes);
            Assert.True(Run(hexJob.Do_FindPath));
            // The path leaves out the start, as the mesh check shows, so the straight route would
            // be two nodes; three means a one-step detour.
            Assert.Equal(3, hexJob.path.Count());                                // around the blocked neighbour
            Assert.DoesNotContain(hexJob.path, n => n.key == HexVector.southEast);

            // Nodes 1 and 2 are both one hop from 0 and from 3, but node 1 sits far out at (10,
            // 0), so going through node 2 is much shorter.
            var mesh = new[]
            {
                new PathNodeMesh(0, new Vector2(0, 0), new[] { 1, 2 }),
                new PathNodeMesh(1, new Vector2(10, 0), new[] { 0, 3 }),
                new PathNodeMesh(2, new Vector2(1, 1), new[] { 0, 3 }),
                new PathNodeMesh(3, new Vector2(2, 0), new[] { 1, 2 }),
            };
            var meshJob = new PathFindingJobMesh(0, 3, mesh);
            Assert.True(Run(meshJob.Do_FindPath));
            // The start node 0 is not part of the returned path.
            Assert.Equal(new[] { 2, 3 }, meshJob.path.Select(n => n.key));      // the short way

            // debug mode steps the search frame by frame as allowed
            PathFinding.debug = true;
            // With zero allowed steps the debug search cannot advance, so five frames later it is
            // still unfinished.
            PathFinding.allowedSteps = 0;
            var stepped = new PathFindingJobSqr(new Vector2Int(0, 0), new Vector2Int(1, 0), nodes);
            bool done = false;
            async void runStepped() { await stepped.Do_FindPath(); done = true; }
            runStepped();
            UnityHost.RunFrames(5);
            Assert.False(done);
            // Raising the allowance lets the same search run on to completion within twenty
            // frames.
            PathFinding.allowedSteps = 100;
            Assert.True(UnityHost.RunUntil(() => done, 20));
            Assert.True(stepped.hasFoundPath);
            stepped.Do_Stop();
            PathFinding.debug = false;
        }

        /// <summary>
        /// Logs its id on each managed update; the self-removing instance unregisters itself from
        /// inside the manager's own update pass, which the ordering test relies on.
        /// </summary>
        public class Counter : MonoBehaviour, IManagedUpdate
        {
            public List<string> log;
            public string id;
            public UpdateManager manager;
            public void On_ManagedUpdate()
            {
                log.Add(id);
                if (id == "self-removing") manager.Do_RemoveUpdate(this);
            }
        }

        [Fact]
        public void UpdateManager_updates_in_priority_order()
        {
            Kit.Fresh();
            var log = new List<string>();
            UpdateManager manager = null;
            Counter first = null, third = null;
            UnityHost.BuildScene(() =>
            {
                var go = new GameObject("Updates");
                first = go.AddComponent<Counter>(); first.id = "first"; first.log = log;
                third = go.AddComponent<Counter>(); third.id = "third"; third.log = log;
                var notManaged = go.AddComponent<GoToScene>();               // listed by mistake: left out
                manager = go.AddComponent<UpdateManager>();
                Kit.Set(manager, "firstPriority", new MonoBehaviour[] { first });
                Kit.Set(manager, "secondPriority", new MonoBehaviour[] { notManaged });
                Kit.Set(manager, "thirdPriority", new MonoBehaviour[] { third });
            });
            var removing = new GameObject("r").AddComponent<Counter>();
            removing.id = "self-removing"; removing.log = log; removing.manager = manager;
            // Registered at run time with second priority, so it runs between the first and third
            // lists.
            manager.Do_AddUpdate(removing, UpdateManager.Priority.Second);
            UnityHost.RunFrames(2);
            // Frame one runs first, the self-removing counter, then third; that counter removed
            // itself during its own update, so frame two runs only first and third.
            Assert.Equal(new[] { "first", "self-removing", "third", "first", "third" }, log);
            // Removing with the explicit priority returns true, and a second removal of the same
            // behaviour finds nothing and returns false.
            Assert.True(manager.Do_RemoveUpdate(first, UpdateManager.Priority.First));
            Assert.False(manager.Do_RemoveUpdate(first));
        }

        [Fact]
        public void TextureTools_flip_split_fill_resize_and_recolour_pixels()
        {
            Kit.Fresh();
            var texture = new Texture2D(4, 2);
            var pixels = new Color32[8];
            // The red channel is i × 30, giving the eight pixels distinct values from 0 to 210 so
            // each one can be traced after a transform.
            for (int i = 0; i < 8; i++) pixels[i] = new Color32((byte)(i * 30), 0, 0, 255);
            texture.SetPixels32(pixels);
            texture.Apply();

            // Element 0 of the result equals pixels[3], the far end of the first row of four, so
            // the order within a row is mirrored.
            Color32[] flipped = TextureTools.GetFlipped(texture, false, true);
            Assert.Equal(pixels[3].r, flipped[0].r);
            // The second half starts at pixels[2], so the 4-wide texture splits into left and
            // right halves two columns wide.
            Texture2D[] halves = TextureTools.SplitTexture(texture);
            Assert.Equal(pixels[2].r, halves[1].GetPixels32()[0].r);

            Texture2D resized = TextureTools.ResizeTexture(texture, TextureTools.ImageFilterMode.Nearest, 8, 4);
            Assert.Equal(32, resized.GetPixels32().Length);                  // the last row and column stay in range
            // Seven by three is an odd size that does not divide the source evenly; 7 × 3 = 21
            // pixels.
            Texture2D smooth = TextureTools.ResizeTexture(texture, TextureTools.ImageFilterMode.Biliner, 7, 3);
            Assert.Equal(21, smooth.GetPixels().Length);

            // A white 3 by 3 canvas with its middle column painted black as a wall.
            var canvas = new Texture2D(3, 3);
            canvas.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 9).ToArray());
            canvas.SetPixel(1, 0, Color.black); canvas.SetPixel(1, 1, Color.black); canvas.SetPixel(1, 2, Color.black);
            canvas.Apply();
            // The fill starts at the bottom-left and replaces white with red; the black column
            // stops it from reaching column 2.
            TextureTools.FloodFill(canvas, new Vector2Int(0, 0), Color.white, Color.red, 0.01f);
            Assert.Equal(Color.red, canvas.GetPixel(0, 2));
            Assert.Equal(Color.white, canvas.GetPixel(2, 2));                 // behind the black line

            // Pixel (1,1) was black, so it reads blue in the returned texture.
            Texture2D recoloured = TextureTools.ChangeColors(canvas, Color.black, Color.blue);
            Assert.Equal(Color.blue, recoloured.GetPixel(1, 1));
            Texture2D padded = TextureTools.AddWhiteSpace(texture);
            // The 4-wide texture comes back 6 wide.
            Assert.Equal(6, padded.width);
            Texture2D rotated = TextureTools.RotateTexture(canvas, 180);
            // A half turn maps (x, y) to (2 − x, 2 − y), so the red left column ends up on the
            // right and (2,0) is red.
            Assert.Equal(Color.red, rotated.GetPixel(2, 0));
        }

        [Fact]
        public void Scene_helpers_load_scenes_and_follow_the_main_camera()
        {
            Kit.Fresh();
            Camera menuCamera = null, gameCamera = null;
            // Each registered scene builds a camera tagged MainCamera when it loads, so each scene
            // has its own main camera to find.
            UnityHost.RegisterScene(0, "Menu", () => { menuCamera = new GameObject("MenuCamera").AddComponent<Camera>(); menuCamera.tag = "MainCamera"; });
            UnityHost.RegisterScene(1, "Game", () => { gameCamera = new GameObject("GameCamera").AddComponent<Camera>(); gameCamera.tag = "MainCamera"; });
            SceneManager.LoadScene(0);
            UnityHost.RunFrames(1);
            // After the first load the camera is refreshed by an explicit call; after the scene
            // change below no such call is made.
            MainCamera.UpdateCam();
            Assert.Same(menuCamera, MainCamera.Cam);

            var button = new GameObject("ToGame").AddComponent<GoToScene>();
            Kit.Set(button, "sceneName", "Game");
            button.ToScene();
            UnityHost.RunFrames(2);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Same(gameCamera, MainCamera.Cam);                            // refreshed on the scene change

            var events = ApplicationEvents.Instance;
            // Reading Instance twice must return the same object.
            Assert.Same(events, ApplicationEvents.Instance);
            var seen = new List<string>();
            events.onPause.AddListener(() => seen.Add("pause"));
            events.onFocus.AddListener(() => seen.Add("focus"));
            events.onQuit.AddListener(() => seen.Add("quit"));
            UnityHost.SetApplicationPause(true);
            UnityHost.SetApplicationPause(false);
            Application.Quit();
            UnityHost.RunUntilQuit(5);
            // Each listener is expected to fire once, in the order pause, focus, quit.
            Assert.Equal(new[] { "pause", "focus", "quit" }, seen);
        }
    }
}
