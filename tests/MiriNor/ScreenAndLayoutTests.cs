using System.Collections.Generic;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.MiriNor
{
    public class ScreenAndLayoutTests
    {
        private static RectTransform Child(RectTransform parent, float w, float h) => Kit.Rect("child", parent, new Vector2(w, h));

        [Fact]
        public void Horizontal_and_vertical_layouts_place_and_size_children()
        {
            Kit.Fresh();
            var row = Kit.Rect("row", null, new Vector2(500, 60)).gameObject.AddComponent<SimpleHorizontalLayoutGroup>();
            row.padding = new RectOffset(10, 10, 5, 5);
            row.spacing = 4;
            row.childAlignment = TextAnchor.UpperLeft;
            RectTransform a = Child(row.RectTransform, 50, 20), b = Child(row.RectTransform, 30, 40);
            Child(row.RectTransform, 99, 99).gameObject.SetActive(false);     // inactive children are left out
            row.BuildLayout();
            Assert.Equal(new Vector2(10 + 50 + 4 + 30 + 10, 5 + 40 + 5), row.RectTransform.sizeDelta);
            Assert.Equal(new Vector2(10 + 25, -5 - 10), a.anchoredPosition);  // pivot in the middle
            Assert.Equal(new Vector2(10 + 50 + 4 + 15, -5 - 20), b.anchoredPosition);

            row.widthSetting = SimpleOneDimensionalLayout.SizeSetting.LayoutSizeDividedByNumberOfChildren;
            row.RectTransform.sizeDelta = new Vector2(224, 50);
            row.BuildLayout();
            Assert.Equal(100f, a.sizeDelta.x);                                 // (224 - 20 - 4) / 2
            Assert.Equal(100f, b.sizeDelta.x);

            var column = Kit.Rect("column", null, new Vector2(80, 10)).gameObject.AddComponent<SimpleVerticalLayoutGroup>();
            column.spacing = 10;
            column.childAlignment = TextAnchor.UpperCenter;
            RectTransform c = Child(column.RectTransform, 40, 30), d = Child(column.RectTransform, 80, 30);
            column.BuildLayout();
            Assert.Equal(new Vector2(80, 70), column.RectTransform.sizeDelta);
            Assert.Equal(new Vector2(40, -15), c.anchoredPosition);             // centred in the wider column
            Assert.Equal(new Vector2(40, -55), d.anchoredPosition);

            var empty = Kit.Rect("empty", null, new Vector2(80, 80)).gameObject.AddComponent<SimpleVerticalLayoutGroup>();
            empty.padding = new RectOffset(1, 2, 3, 4);
            empty.BuildLayout();
            Assert.Equal(new Vector2(3, 7), empty.RectTransform.sizeDelta);
        }

        [Fact]
        public void Grid_and_anchor_layouts_place_children_in_cells()
        {
            Kit.Fresh();
            var grid = Kit.Rect("grid", null, new Vector2(200, 100)).gameObject.AddComponent<SimpleGridLayoutGroup>();
            grid.widthSetting = SimpleGridLayoutGroup.SizeSetting.AutoSize;
            grid.heightSetting = SimpleGridLayoutGroup.SizeSetting.AutoSize;
            grid.columnCount = 2; grid.rowCount = 2;
            grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            grid.childAlignment = TextAnchor.LowerLeft;
            var children = new List<RectTransform>();
            for (int i = 0; i < 5; i++) children.Add(Child(grid.RectTransform, 10, 10));
            grid.BuildLayout();
            Assert.Equal(new Vector2(100, 50), children[0].sizeDelta);         // cells share the layout
            Assert.Equal(new Vector2(50, 75), children[0].anchoredPosition);   // top left cell
            Assert.Equal(new Vector2(150, 25), children[3].anchoredPosition);
            Assert.False(children[4].gameObject.activeSelf);                   // out of range

            var counted = Kit.Rect("counted", null, new Vector2(250, 10)).gameObject.AddComponent<SimpleGridLayoutGroup>();
            counted.padding = new RectOffset(10, 10, 0, 0);
            counted.widthSetting = SimpleGridLayoutGroup.SizeSetting.AutoCount;
            counted.heightSetting = SimpleGridLayoutGroup.SizeSetting.AutoAspect;
            counted.childWidth = 50;
            counted.fitLayoutWidth = true;
            for (int i = 0; i < 6; i++) Child(counted.RectTransform, 1, 1);
            counted.BuildLayout();
            Assert.Equal(new Vector2(220, 100), counted.RectTransform.sizeDelta);   // as many columns as fit, padding kept

            var anchors = Kit.Rect("anchors", null).gameObject.AddComponent<SimpleAnchorLayout>();
            anchors.layoutBehaviour = SimpleAnchorLayout.LayoutBehaviour.AutoRowCount;
            anchors.columnCount = 2;
            anchors.startCorner = GridLayoutGroup.Corner.LowerLeft;
            RectTransform e = Child(anchors.RectTransform, 1, 1), f = Child(anchors.RectTransform, 1, 1), g = Child(anchors.RectTransform, 1, 1);
            anchors.BuildLayout();
            Assert.Equal(new Vector2(0.5f, 0f), f.anchorMin);
            Assert.Equal(new Vector2(0.5f, 1f), g.anchorMax);

            // AutoBuildLayout builds on start and again when the screen size changes
            var auto = anchors.gameObject.AddComponent<AutoBuildLayout>();
            auto.layout = grid; auto.buildOnStart = true; auto.rebuildOnScreenResize = true;
            new GameObject("listener").AddComponent<ScreenResizeListener>();
            children[4].gameObject.SetActive(true);
            grid.columnCount = 3;
            UnityHost.RunFrames(2);
            Assert.True(children[4].gameObject.activeSelf);
            grid.rowCount = 1;
            Screen.SetResolution(800, 600, false);
            UnityHost.RunFrames(2);
            Assert.False(children[4].gameObject.activeSelf);
        }

        [Fact]
        public void Screen_size_listeners_safe_rect_upscale_and_version_text_follow_the_screen()
        {
            Kit.Fresh();
            Screen.SetResolution(1000, 500, false);
            UnityHost.RunFrames(1);
            var sizes = new List<(int, int)>();
            ScreenSizeChangedDelegate onSize = (w, h) => sizes.Add((w, h));
            ScreenResizeListener.ScreenSizeChangedEvent += onSize;
            var listener = new GameObject("listener").AddComponent<ScreenResizeListener>();
            var second = new GameObject("second").AddComponent<ScreenResizeListener>();   // a second listener removes itself
            var checker = new GameObject("checker").AddComponent<ResolutionChecker>();
            int changes = 0;
            checker.onResolutionChange.AddListener(() => changes++);

            var canvas = Kit.Rect("canvas", null, new Vector2(2000, 1000));
            var safe = canvas.gameObject.AddComponent<SafeRect>();
            var safeRect = Kit.Rect("safe", canvas);
            Kit.Set(safe, "canvasRectTransform", canvas);
            Kit.Set(safe, "thisRectTransform", safeRect);

            var background = Kit.Rect("background", canvas).gameObject.AddComponent<UpscaleImageScreenSizeListener>();
            background.gameObject.AddComponent<RawImage>();
            background.SetTexture(new Texture2D(400, 100), false);
            background.Upscale(canvas);
            Assert.Equal(new Vector2(4000, 1000), ((RectTransform)background.transform).sizeDelta);  // covers, keeps aspect

            UnityHost.RunFrames(2);
            Screen.SetResolution(500, 500, false);
            UnityHost.RunFrames(2);
            Assert.True(second == null);
            Assert.Equal(new[] { (500, 500) }, sizes);
            Assert.Equal(1, changes);
            Assert.Equal(new Vector2(2000, 1000), safeRect.sizeDelta);         // whole screen is safe: fills the canvas
            ScreenResizeListener.ScreenSizeChangedEvent -= onSize;

            var text = new GameObject("version").AddComponent<TextMeshProUGUI>();
            text.gameObject.AddComponent<VersionText>();
            Assert.Equal(Application.version, text.text);
        }

        [Fact]
        public void Loading_icons_animate_and_the_loader_can_be_interrupted()
        {
            Kit.Fresh();
            RectTransform spinner = null;
            Image fill = null;
            MH_Loader loader = null;
            UnityHost.BuildScene(() =>
            {
                var icon = new GameObject("icon");
                var rotate = icon.AddComponent<RotateLoadingIcon>();
                fill = icon.AddComponent<Image>();
                Kit.Set(rotate, "animateImageFill", true);
                Kit.Set(rotate, "imageToFill", fill);
                Kit.Set(rotate, "animateRotation", true);
                spinner = Kit.Rect("spinner", icon.transform);
                Kit.Set(rotate, "rectToRotate", spinner);

                loader = new GameObject("loader").AddComponent<MH_Loader>();
                var frames = System.Array.CreateInstance(typeof(MH_Loader).GetNestedType("Frame", System.Reflection.BindingFlags.NonPublic), 3);
                Kit.Set(loader, "frames", frames);
            });
            UnityHost.RunFrames(20);
            Assert.NotEqual(0f, spinner.localEulerAngles.z);
            Assert.InRange(fill.fillAmount, 0f, 1f);

            GameObject loaderObject = loader.gameObject;
            UnityHost.RunFrames(30);
            Assert.True(Kit.Get<Image>(loader, "bigBar").fillAmount > 0f);
            bool interrupted = false;
            loader.Do_InteruptRoutine(() => interrupted = true);
            Assert.True(UnityHost.RunUntil(() => interrupted, 120));
            Assert.False(loaderObject.activeSelf);
        }

        [Fact]
        public void Rounded_corners_gradient_and_canvas_objects_set_their_graphics()
        {
            Kit.Fresh();
            var info = ScriptableObject.CreateInstance<RoundedCorners_Info>();
            var sprites = new List<Sprite>();
            for (int code = 0; code < 16; code++)
            {
                var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
                sprite.name = "corner_" + System.Convert.ToString(code, 2).PadLeft(4, '0');
                sprites.Add(sprite);
            }
            Kit.Set(info, "spriteArray", sprites.ToArray());
            Kit.Set(info, "codeStartIndex", 7);
            var image = new GameObject("panel").AddComponent<Image>();
            var rounded = image.gameObject.AddComponent<RoundedCornersImage>();
            Kit.Set(rounded, "info", info);
            rounded.Do_SetSprite(true, false, false, true);
            Assert.Equal("corner_1001", image.sprite.name);
            Assert.Equal(Image.Type.Sliced, image.type);

            var gradient = image.gameObject.AddComponent<Gradient>();
            gradient.topColor = Color.white; gradient.bottomColor = Color.black;
            var helper = new VertexHelper();
            helper.AddVert(new Vector3(0, 0), Color.red, Vector4.zero);
            helper.AddVert(new Vector3(0, 10), Color.red, Vector4.zero);
            helper.AddVert(new Vector3(0, 5), Color.red, Vector4.zero);
            helper.AddTriangle(0, 1, 2);
            gradient.ModifyMesh(helper);
            UIVertex vertex = default;
            helper.PopulateUIVertex(ref vertex, 2);
            Assert.InRange(vertex.color.r, 126, 129);

            var canvasObject = new GameObject("canvas", typeof(RectTransform), typeof(Canvas));
            canvasObject.SetActive(false);
            Kit.Set(canvasObject.AddComponent<CanvasObject>(), "mainCanvas", true);
            canvasObject.SetActive(true);
            CanvasObject main = CanvasObject.MainCanvas;
            Assert.Same(canvasObject, main.gameObject);
            main.CanvasHide();
            Assert.False(canvasObject.GetComponent<Canvas>().enabled);
            main.CanvasShow();
            Assert.True(canvasObject.GetComponent<Canvas>().enabled);
            main.CanvasInactive();
            Assert.False(canvasObject.activeSelf);
        }
    }
}
