using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;
using Xunit;

namespace Tests.MiriNor
{
    public class MathAndDataTests
    {
        [Fact]
        public void FrankMath_eases_follow_the_ease_and_curve_members()
        {
            // Cubic runs the cubic curves, not the quad ones
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(0.5f, EaseType.EaseIn, CalculateType.Cubic), 0.125f));
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(0.5f, EaseType.EaseIn, CalculateType.Quad), 0.25f));
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(0.3f, EaseType.Linear, CalculateType.Bounce), 0.3f));
            // ease members that name their own curve, and time-base members that keep the default curve
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(0.5f, EaseType.EaseInQuad, CalculateType.Unscaled), 0.25f));
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(0.5f, EaseType.OutSine, default), Mathf.Sin(Mathf.PI / 4f)));
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(0.5f, EaseType.Out, CalculateType.Unscaled), 0.875f));
            Assert.Equal(EaseType.EaseOutBack, EaseType.BackOut);
            Assert.True(FrankMath.Get_LerpValue(0.8f, EaseType.EaseOutBack, CalculateType.Linear) > 1f);
            Assert.True(Kit.Near(FrankMath.Get_LerpValue(1f, EaseType.EaseInOut, CalculateType.Elastic), 1f));

            Assert.True(Kit.Near(FrankMath.Remap(0, 10, 100, 200, 5), 150));
            int flags = FrankMath.CreateFlags(1, 3);
            Assert.True(FrankMath.IsFlagSet(flags, 3));
            Assert.False(FrankMath.IsFlagSet(FrankMath.RemoveFlagValue(flags, 3), 3));
            Assert.False(FrankMath.IsFlagSet(flags, 40)); // invalid bit is refused
            Assert.True(Kit.Near(FrankMath.BezierPoint(0.5f, Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 0, 0)), new Vector3(1, 1, 0)));
            Assert.True(Kit.Near(MHMath.CalculateBezierPoint(0.5f, Vector3.zero, Vector3.up, Vector3.up, Vector3.zero), new Vector3(0, 0.75f, 0)));
        }

        [Fact]
        public void FrankRandom_shuffles_keep_every_entry()
        {
            int[] array = Enumerable.Range(0, 50).ToArray();
            FrankRandom.Do_ShuffleArray(ref array);
            Assert.Equal(Enumerable.Range(0, 50), array.OrderBy(i => i));
            Assert.NotEqual(Enumerable.Range(0, 50), array);

            var list = new List<string> { "a", "b", "c" };
            FrankRandom.Do_ShuffleList(ref list);
            Assert.Equal(new[] { "a", "b", "c" }, list.OrderBy(s => s));
            Assert.Contains(FrankRandom.Get_RandomEntry(4, 5, 6), new[] { 4, 5, 6 });
            Assert.Equal(2, Enumerable.Range(0, 200).Select(_ => FrankRandom.Get_CoinFlip()).Distinct().Count());
        }

        [Fact]
        public void HexVector_world_position_round_trips_and_rings_have_six_times_radius()
        {
            foreach (var hex in new HexVector(0, 0).Get_Area(3, true))
            {
                Vector2 world = hex.Get_HexToWorldPosition(2f);
                Assert.Equal(hex, HexVector.Get_WorldToHexPosition(world, 2f));
                Assert.Equal(hex, HexVector.Get_WorldToHexPosition(world + new Vector2(0.3f, -0.3f), 2f));
            }

            var center = new HexVector(2, -1);
            Assert.Equal(12, center.Get_Ring(2).Count());
            Assert.All(center.Get_Ring(2), h => Assert.Equal(2, center.Get_Distance(h)));
            Assert.Equal(1 + 6 + 12, center.Get_Area(2, true).Count());
            Assert.Equal(6, center.Get_Neighbors().Count());
            Assert.Equal(HexVector.north, HexVector.north.Get_RotatedClockwise().Get_RotatedCounterClockwise());
            Assert.Equal(HexVector.south, HexVector.north.Get_RotatedClockwiseTwice().Get_RotatedClockwise());
        }

        [Fact]
        public void Color_models_convert_back_to_rgb()
        {
            var color = new Color(0.2f, 0.6f, 0.4f, 1f);
            Color back = CMYK.RGBToCMYK(color).rgbColor;
            Assert.True(Kit.Near(back.r, 0.2f) && Kit.Near(back.g, 0.6f) && Kit.Near(back.b, 0.4f));
            Assert.Equal(Color.black, ColorTools.DarkOrLight(Color.white, Color.black, Color.white));
            Assert.Equal(Color.white, ColorTools.DarkOrLight(new Color(0.1f, 0.1f, 0.1f), Color.black, Color.white));
            Assert.True(Kit.Near(ColorTools.Invert(color).g, 0.4f));

            Color red = RYB.RYBToColor(new RYB(1, 0, 0));
            Assert.True(red.r > 0.9f && red.g < 0.1f && red.b < 0.1f);
            RYB ryb = RYB.ColorToRYB(new Color(0f, 1f, 0f)); // green is yellow plus blue
            Assert.True(ryb.y > 0.5f && ryb.b > 0.5f && ryb.r < 0.1f);
        }

        private class Item : IHeapItem<Item>
        {
            public int value;
            public int heapIndex { get; set; }
            public int CompareTo(Item other) => other.value.CompareTo(value); // smaller value first
        }

        [Fact]
        public void Heap_returns_items_in_priority_order_and_updates()
        {
            var heap = new Heap<Item>(10);
            var items = new[] { 5, 1, 9, 3, 7 }.Select(v => new Item { value = v }).ToArray();
            foreach (var item in items) heap.Do_Add(item);
            Assert.True(heap.Get_Contains(items[2]));
            items[2].value = 0;
            heap.Do_UpdateItem(items[2]);
            var order = new List<int>();
            while (heap.Get_Count() > 0) order.Add(heap.Do_RemoveFirst().value);
            Assert.Equal(new[] { 0, 1, 3, 5, 7 }, order);
        }

        [Fact]
        public void MultiKeyDict_and_SerializedDictionary_keep_values_by_keys()
        {
            var dict = new MultiKeyDict<string, int, int, string>();
            Assert.True(dict.Do_AddValue("a", 1, 2, "x"));
            Assert.False(dict.Do_AddValue("a", 1, 2, "y"));          // keys taken
            Assert.True(dict.Do_AddValue("a", 1, 2, "z", true));     // replaced
            dict.Do_AddValue("b", 1, 2, "w");
            Assert.Equal("z", dict.Get_Value("a", 1, 2));
            Assert.Equal(2, dict.Get_Count());
            Assert.False(dict.Get_ContainsValue("c", 1, 2));

            var serialized = new SerializedDictionary<string, int> { { "one", 1 }, { "two", 2 } };
            ((ISerializationCallbackReceiver)serialized).OnBeforeSerialize();
            string json = JsonUtility.ToJson(new Holder { dict = serialized });
            var loaded = JsonUtility.FromJson<Holder>(json).dict;
            Assert.Equal(2, loaded["two"]);
            Assert.Equal(2, loaded.Count);
        }

        [System.Serializable]
        private class Holder { public SerializedDictionary<string, int> dict; }

        [Fact]
        public void Clipboard_pastes_by_type_until_a_scene_loads()
        {
            Kit.Fresh();
            UnityHost.RegisterScene(0, "Empty", () => { });
            Clipboard.Copy(42);
            Clipboard.Copy("text");
            Assert.True(Clipboard.HasValue(out int number));
            Assert.Equal(42, number);
            Assert.Equal("text", Clipboard.Paste<string>());
            Clipboard.Clear<string>();
            Assert.False(Clipboard.HasValue<string>());
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            UnityHost.RunFrames(2);
            Assert.False(Clipboard.HasValue<int>());
        }
    }
}
