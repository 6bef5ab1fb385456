/*
 * Static helpers that edit textures and their raw pixel arrays on the CPU: padding, splitting,
 * flipping, flood fills, resizing, color swapping and rotation. Pixels are addressed as flat
 * arrays in GetPixels32 order through GetColourIndex, with index = y * width + x. Helpers either
 * return a new texture or array, or change a passed array or texture in place; the flood-fill
 * wrappers end with SetPixels32 and Apply so edits reach the GPU. Color32Equals supplies the
 * tolerance test shared by both flood fills, and RotX and RotY supply the rotation used by both
 * rotate methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
    public static class TextureTools
    {
        /// <summary>
        /// Returns a new texture 1.5 times the size in each dimension, using integer division, with
        /// the source's non-transparent pixels centered on a transparent background; the filter
        /// mode is copied.
        /// </summary>
        public static Texture2D AddWhiteSpace(Texture2D texture2D)
        {
            Texture2D outputTexture = new Texture2D(texture2D.width + texture2D.width / 2, texture2D.height + texture2D.height / 2);
            outputTexture.filterMode = texture2D.filterMode;
            int width = outputTexture.width;
            int height = outputTexture.height;

            Color32[] colors = outputTexture.GetPixels32();

            // Every pixel is overwritten with transparent black, so the new texture's initial
            // contents are not used.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    colors[GetColourIndex(x, y, width)] = new Color32(0, 0, 0, 0);
                }
            }
            
            Vector2Int quarterMark = new Vector2Int((int)(width/2f), (int)(height/2f));

            Color32[] colors2 = texture2D.GetPixels32();
            for (int x = 0; x < texture2D.width; x++)
            {
                for (int y = 0; y < texture2D.height; y++)
                {
                    Color32 color = colors2[GetColourIndex(x, y, texture2D.width)];

                    // Fully transparent source pixels are skipped, which leaves the cleared margin
                    // color in their place.
                    if (color.a > 0)
                    {
                        // A 100x60 source gives a 150x90 output, quarterMark (75, 45) and offset
                        // (25, 15), so the source lands centered with 25 columns and 15 rows of
                        // transparent margin on each side.
                        Vector2Int vector = new Vector2Int(quarterMark.x + x, quarterMark.y + y);
                        vector.x -= texture2D.width / 2;
                        vector.y -= texture2D.height / 2;

                        if (vector.x < outputTexture.width && vector.y < height && vector.y >= 0 && vector.x >= 0)
                        {
                            if (color.a != 0)
                                colors[GetColourIndex(vector.x, vector.y, width)] = color;
                        }
                    }
                }
            }

            outputTexture.SetPixels32(colors);
            outputTexture.Apply();

            return outputTexture;
        }

        /// <summary>
        /// Returns a new pixel array, not a texture, in the same row order as GetPixels32.
        /// </summary>
        public static Color32[] GetFlipped(Texture2D input, bool vertical, bool horizontal)
        {
            return GetMothaFlippinJoke(input.GetPixels32(), vertical, horizontal, input.width, input.height);
        }

        /// <summary>
        /// Splits a texture into left and right halves, each width/2 wide and full height, returned
        /// as [left, right] and already applied. For width 6, the left half takes columns 0 to 2
        /// and the right half takes columns 3 to 5.
        /// </summary>
        public static Texture2D[] SplitTexture(Texture2D input)
        {
            int width = input.width;
            int height = input.height;

            Texture2D[] output = new Texture2D[2] { new Texture2D(width / 2, height), new Texture2D(width / 2, height) };

            Color32[] colors = input.GetPixels32();
            Color32[] leftColors = new Color32[(width / 2) * height];
            Color32[] rightColors = new Color32[(width / 2) * height];

            int ind = 0;
            int newInd = 0;
            for (int x = 0; x < width / 2; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    ind = GetColourIndex(x, y, width);
                    newInd = GetColourIndex(x, y, width / 2);

                    leftColors[newInd] = colors[ind];
                    // The right half reads the same row, shifted by half the source width.
                    rightColors[newInd] = colors[GetColourIndex(x + input.width / 2, y, width)];
                }
            }

            output[0].SetPixels32(leftColors);
            output[1].SetPixels32(rightColors);

            output[0].Apply();
            output[1].Apply();

            return output;
        }

        /// <summary>
        /// Builds the result by reading, for each destination pixel, the source pixel at the
        /// mirrored position; colors must hold width*height entries in row-major order. With width
        /// 4, a horizontal flip fills column 0 from column 3, and with both flags off it is a plain
        /// copy.
        /// </summary>
        public static Color32[] GetMothaFlippinJoke(Color32[] colors, bool vertical, bool horizontal, int width, int height)
        {
            Color32[] flippedColors = new Color32[colors.Length];

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int flippedInd = 0;

                    if (horizontal && vertical)
                    {
                        flippedInd = width - 1 - x + (height - 1 - y) * width;

                    }
                    else if (horizontal && !vertical)
                    {
                        flippedInd = width - 1 - x + (y) * width;
                    }
                    else if (!horizontal && vertical)
                    {
                        flippedInd = x + (height - 1 - y) * width;
                    }
                    else if (!horizontal && !vertical)
                    {
                        flippedInd = x + y * width;
                    }

                    flippedColors[x + y * width] = colors[flippedInd];
                }
            }

            return flippedColors;
        }

        /// <summary>
        /// Uses the same centering as AddWhiteSpace but returns only the padded pixel array. A
        /// caller must size any texture as width + width/2 by height + height/2 to use it.
        /// </summary>
        public static Color32[] AddWhiteSpaceColor(Texture2D texture2D)
        {
            int width = texture2D.width + texture2D.width / 2;
            int height = texture2D.height + texture2D.height / 2;
            Color32[] outputTexture = new Color32[width * height];

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    outputTexture[GetColourIndex(x, y, width)] = new Color32(0, 0, 0, 0);
                }
            }

            Vector2Int quarterMark = new Vector2Int((int)(width / 2f), (int)(height / 2f));

            Color32[] colors = texture2D.GetPixels32();
            for (int x = 0; x < texture2D.width; x++)
            {
                for (int y = 0; y < texture2D.height; y++)
                {
                    Color32 color = colors[GetColourIndex(x, y, texture2D.width)];

                    if (color.a > 0)
                    {
                        Vector2Int vector = new Vector2Int(quarterMark.x + x, quarterMark.y + y);
                        vector.x -= texture2D.width / 2;
                        vector.y -= texture2D.height / 2;

                        if (vector.x < width && vector.y < height && vector.y >= 0 && vector.x >= 0)
                        {
                            if (color.a != 0)
                                outputTexture[GetColourIndex(vector.x, vector.y, width)] = color;
                        }
                    }
                }
            }

            return outputTexture;
        }

        /// <summary>
        /// Reads the texture's pixels, fills them in place, then writes them back and calls Apply
        /// so the change reaches the GPU.
        /// </summary>
        public static void FloodFill(Texture2D texture2D, Vector2Int pixelPosition, Color32 targetColor, Color32 replacementColor, float tolerance)
        {
            Color32[] colors = texture2D.GetPixels32();
            FloodFill(colors, texture2D, pixelPosition, targetColor, replacementColor, tolerance);

            texture2D.SetPixels32(colors);
            texture2D.Apply();
        }

        public static void FloodFill(Color32[] colors, Texture2D texture2D, Vector2Int pixelPosition, Color32 targetColor, Color32 replacementColor, float tolerance)
        {
            // The targetColor argument is replaced by the texture's pixel at the start point, so
            // only that sampled color decides what gets filled.
            targetColor = texture2D.GetPixel(pixelPosition.x, pixelPosition.y);
            // When the RGB of target and replacement differ by more than the tolerance, matching
            // uses RGB only. When they are close, alpha must match too, so filled pixels stop
            // matching and the fill ends.
            bool skipAlpha = !Color32Equals(targetColor, replacementColor, tolerance);
            // Filling a color with itself would keep re-matching every filled pixel and loop
            // forever, so that case returns without changes.
            if (Color32Equals(targetColor, replacementColor, tolerance, false))
            {
                return;
            }
            DateTime before = DateTime.Now;

            // Uses an explicit stack of positions instead of recursion. Neighbours are pushed
            // without bounds checks and are discarded when popped if they fall outside the
            // texture.
            Stack<Vector2Int> pixelStack = new Stack<Vector2Int>();
            pixelStack.Push(pixelPosition);

            Vector2Int currPixelPosition; // Current pixel position which is being processed.
            int currPixelIndex; // An one-dimensional index of <code>currentPixelPosition</code> in pixel array.
            while (pixelStack.Count > 0)
            {
                currPixelPosition = pixelStack.Pop();
                if (currPixelPosition.x >= texture2D.width || currPixelPosition.x < 0 ||
                    currPixelPosition.y >= texture2D.height || currPixelPosition.y < 0) continue; // Ignore pixels outside the canvas
                currPixelIndex = GetColourIndex(currPixelPosition.x, currPixelPosition.y, texture2D.width);
                // Pixels already replaced no longer match the target, so a pixel pushed several
                // times is filled only once.
                if (!Color32Equals(colors[currPixelIndex], targetColor, tolerance, skipAlpha))
                    continue;
                colors[currPixelIndex] = replacementColor;
                pixelStack.Push(new Vector2Int(currPixelPosition.x - 1, currPixelPosition.y));
                pixelStack.Push(new Vector2Int(currPixelPosition.x + 1, currPixelPosition.y));
                pixelStack.Push(new Vector2Int(currPixelPosition.x, currPixelPosition.y - 1));
                pixelStack.Push(new Vector2Int(currPixelPosition.x, currPixelPosition.y + 1));
             }

            // The elapsed fill time in milliseconds is written to the Unity log.
            DateTime after = DateTime.Now;
            int ind = (int)(after - before).TotalMilliseconds;
            Debug.Log("Timed at " + ind);
        }

        /// <summary>
        /// Same read, fill, write and Apply wrapper as FloodFill, using the column-span variant.
        /// </summary>
        public static void FloodFillLines(Texture2D texture2D, Vector2Int pixelPosition, Color32 targetColor, Color32 replacementColor, float tolerance)
        {
            Color32[] colors = texture2D.GetPixels32();
            FloodFillLines(colors, texture2D, pixelPosition, targetColor, replacementColor, tolerance);

            texture2D.SetPixels32(colors);
            texture2D.Apply();
        }

        /// <summary>
        /// Scanline flood fill that works along columns. Each popped seed walks down to the bottom
        /// of its matching run, then fills upward, seeding the neighbouring columns once per run
        /// instead of once per pixel.
        /// </summary>
        public static void FloodFillLines(Color32[] colors, Texture2D texture, Vector2Int pixelPosition, Color32 targetColor, Color32 replacementColor, float tolerance)
        {
            int w = texture.width;
            int h = texture.height;

            // Here the target is read from the colors array rather than the texture, with the same
            // skipAlpha and same-color rules as FloodFill.
            targetColor = colors[GetColourIndex(pixelPosition.x, pixelPosition.y, w)];
            bool skipAlpha = !Color32Equals(targetColor, replacementColor, tolerance);
            if (Color32Equals(targetColor, replacementColor, tolerance, false))
            {
                return;
            }
            DateTime before = DateTime.Now;

            Stack<Vector2Int> pixelStack = new Stack<Vector2Int>();
            pixelStack.Push(pixelPosition);

            bool spanLeft, spanRight = false;

            int y1;

            int x;

            Vector2Int pixelEntry = Vector2Int.zero;

            while (pixelStack.Count != 0)
            {
                pixelEntry = pixelStack.Pop();
                y1 = pixelEntry.y;
                x = pixelEntry.x;

                while (y1 >= 0 && Color32Equals(colors[GetColourIndex(x, y1, w)], targetColor, tolerance, skipAlpha)) y1--;


                // The downward walk stops one row past the run's end (row -1 at most), so stepping
                // back up lands on the lowest row of the run.
                y1++;
                spanLeft = false;
                spanRight = false;
                while (y1 < h && Color32Equals(colors[GetColourIndex(x, y1, w)], targetColor, tolerance, skipAlpha))
                {
                    int ind2 = GetColourIndex(x, y1, w);
                    colors[ind2] = replacementColor;

                    // spanLeft is set after one seed is pushed for a matching run in column x-1
                    // and cleared when that run breaks, so a later run in the same column gets its
                    // own seed. spanRight does the same for column x+1.
                    if (!spanLeft && x > 0 && Color32Equals(colors[GetColourIndex(x - 1, y1, w)], targetColor, tolerance, skipAlpha))
                    {
                        pixelStack.Push(new Vector2Int (x - 1, y1));
                        spanLeft = true;
                    }
                    else if (spanLeft && x - 1 >= 0 && !Color32Equals(colors[GetColourIndex(x - 1, y1, w)], targetColor, tolerance, skipAlpha))
                    {
                        spanLeft = false;
                    }
                    if (!spanRight && x < w - 1 && Color32Equals(colors[GetColourIndex(x + 1, y1, w)], targetColor, tolerance, skipAlpha))
                    {
                        pixelStack.Push(new Vector2Int (x + 1, y1));
                        spanRight = true;
                    }
                    else if (spanRight && x < w - 1 && !Color32Equals(colors[GetColourIndex(x + 1, y1, w)], targetColor, tolerance, skipAlpha))
                    {
                        spanRight = false;
                    }
                    y1++;
                }
            }
            DateTime after = DateTime.Now;
            int ind3 = (int)(after - before).TotalMilliseconds;
            Debug.Log("Timed at "+ ind3);
        }

        
        /// <summary>
        /// Compares each channel in byte units from 0 to 255, so tolerance 10 accepts red 100
        /// against 108 but not against 111. Alpha is compared exactly, and only when skipAlpha is
        /// false.
        /// </summary>
        public static bool Color32Equals(Color32 first, Color32 second, float tolerance, bool skipAlpha = true)
        {
            return Mathf.Abs(first.r - second.r) <= tolerance && Mathf.Abs(first.g - second.g) <= tolerance && Mathf.Abs(first.b - second.b) <= tolerance && ((skipAlpha) ? true : (!skipAlpha && first.a == second.a));
        }

        /// <summary>
        /// Row-major index: (3, 2) in a 10-wide texture is 2 * 10 + 3 = 23.
        /// </summary>
        public static int GetColourIndex(int x, int y, int width)
        {
            return y * width + x;
        }

        /// <summary>
        /// Resamples on the CPU into a new RGBA32 texture without mipmaps, sized by rounding the
        /// requested dimensions. Each destination pixel maps proportionally to a source position,
        /// clamped to the last source row and column, and the filter mode decides how that position
        /// is sampled.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float newWidth, float newHeight)
        {
            //*** Variables
            int i;

            //*** Get All the source pixels
            Color[] aSourceColor = pSource.GetPixels(0);
            Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);

            //*** Calculate New Size
            float xWidth = Mathf.RoundToInt((newWidth));
            float xHeight = Mathf.RoundToInt((newHeight));

            //*** Make New
            Texture2D oNewTex = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);

            //*** Make destination array
            int xLength = (int)xWidth * (int)xHeight;
            Color[] aColor = new Color[xLength];

            Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);

            //*** Loop through destination pixels and process
            Vector2 vCenter = new Vector2();
            for (i = 0; i < xLength; i++)
            {
                //*** Figure out x&y
                float xX = (float)i % xWidth;
                // i walks destination pixels row by row: the column is i mod width and the row is
                // i divided by width.
                float xY = Mathf.Floor((float)i / xWidth);

                //*** Calculate Center
                vCenter.x = (xX / xWidth) * vSourceSize.x;
                vCenter.y = (xY / xHeight) * vSourceSize.y;
                vCenter.x = Mathf.Min(vCenter.x, vSourceSize.x - 1); vCenter.y = Mathf.Min(vCenter.y, vSourceSize.y - 1);

                //*** Do Based on mode
                //*** Nearest neighbour (testing)
                if (pFilterMode == ImageFilterMode.Nearest)
                {
                    //*** Nearest neighbour (testing)
                    vCenter.x = Mathf.Round(vCenter.x);
                    // Mathf.Round rounds halves to even, so upscaling 10 to 20 columns maps
                    // destination column 3 to 1.5, which reads source column 2.
                    vCenter.y = Mathf.Round(vCenter.y);

                    //*** Calculate source index
                    int xSourceIndex = (int)((vCenter.y * vSourceSize.x) + vCenter.x);

                    //*** Copy Pixel
                    aColor[i] = aSourceColor[xSourceIndex];
                }

                //*** Bilinear
                else if (pFilterMode == ImageFilterMode.Biliner)
                {
                    //*** Get Ratios
                    float xRatioX = vCenter.x - Mathf.Floor(vCenter.x);
                    float xRatioY = vCenter.y - Mathf.Floor(vCenter.y);
                    
                    // Because the center is clamped to the last index, Ceil stays inside the
                    // source. When the center is a whole number, Floor and Ceil name the same
                    // pixel and the blend weight is zero.
                    int xTopLeft = (int)(Mathf.Floor(vCenter.y) * vSourceSize.x + Mathf.Floor(vCenter.x));
                    int xTopRight = (int)(Mathf.Floor(vCenter.y) * vSourceSize.x + Mathf.Ceil(vCenter.x));
                    int xBottomLeft = (int)(Mathf.Ceil(vCenter.y) * vSourceSize.x + Mathf.Floor(vCenter.x));
                    int xBottomRight = (int)(Mathf.Ceil(vCenter.y) * vSourceSize.x + Mathf.Ceil(vCenter.x));

                    Color xTopM = Color.Lerp(aSourceColor[xTopLeft], aSourceColor[xTopRight], xRatioX);
                    Color xBottomM = Color.Lerp(aSourceColor[xBottomLeft], aSourceColor[xBottomRight], xRatioX);

                    // Upscaling 10 to 20 columns, destination column 3 sits at 1.5 and blends
                    // source columns 1 and 2 equally.
                    Color xColor = Color.Lerp(xTopM, xBottomM, xRatioY);

                    //*** Copy pixel
                    aColor[i] = xColor;
                }
                else if (pFilterMode == ImageFilterMode.Average)
                {
                    // Averages the source block one destination pixel wide around the center.
                    // Halving 100 to 50 columns gives a pixel size of 2, so destination column 10
                    // centers at 20 and averages columns 19 and 20.
                    int xXFrom = (int)Mathf.Max(Mathf.Floor(vCenter.x - vPixelSize.x * 0.5f), 0);
                    int xXTo = (int)Mathf.Min(Mathf.Ceil(vCenter.x + vPixelSize.x * 0.5f), vSourceSize.x);
                    int xYFrom = (int)Mathf.Max(Mathf.Floor(vCenter.y - vPixelSize.y * 0.5f), 0);
                    int xYTo = (int)Mathf.Min(Mathf.Ceil(vCenter.y + vPixelSize.y * 0.5f), vSourceSize.y);

                    Color xColor = new Color();
                    float xSamples = 0;
                    for (int y = xYFrom; y < xYTo; y++)
                    {
                        for (int x = xXFrom; x < xXTo; x++)
                        {
                            xColor += aSourceColor[(int)(y * vSourceSize.x + x)];
                            xSamples++;
                        }
                    }
                    aColor[i] = xColor / xSamples;
                }
            }

            //*** Set Pixels
            oNewTex.SetPixels(aColor);
            oNewTex.Apply();


            //*** Return
            return oNewTex;
        }

        /// <summary>
        /// Resizes on the GPU: blits into a temporary render texture at the new size, using the
        /// source's filter mode, then reads it back into a new ARGB32 texture. RenderTexture.active
        /// must be set because ReadPixels copies from the active render target; afterwards it is
        /// reset to null and the temporary texture is released.
        /// </summary>
        public static Texture2D Resize(Texture source, int newWidth, int newHeight)
        {
            RenderTexture currRend = RenderTexture.GetTemporary(newWidth, newHeight);
            currRend.filterMode = source.filterMode;
            RenderTexture.active = currRend;
            Graphics.Blit(source, currRend);

            // Mipmaps are kept only if the source had more than one level, and Apply then rebuilds
            // them from the read pixels.
            bool currMips = (source.mipmapCount > 1) ? true : false;

            Texture2D newTexture = new Texture2D(newWidth, newHeight, TextureFormat.ARGB32, currMips);
            newTexture.ReadPixels(new Rect(0f, 0f, newWidth, newHeight), 0, 0);
            newTexture.filterMode = source.filterMode;
            newTexture.Apply();

            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(currRend);

            return newTexture;
        }

        /// <summary>
        /// Returns a new texture of the same size and filter mode in which pixels equal to input,
        /// by Color's == operator, become ouput; the target itself is not written.
        /// </summary>
        public static Texture2D ChangeColors(Texture2D target, Color input, Color ouput)
        {
            Texture2D outTex = new Texture2D(target.width, target.height);
            outTex.filterMode = target.filterMode;

            Graphics.CopyTexture(target, outTex);

            for (int x = 0; x < outTex.width; x++)
            {
                for (int y = 0; y < outTex.height; y++)
                {

                    if (outTex.GetPixel(x, y) == input)
                    {
                        outTex.SetPixel(x, y, ouput);
                    }
                }
            }
            outTex.Apply();

            return outTex;
        }

        /// <summary>
        /// Rotates the pixel array in place by angle degrees about the texture center using inverse
        /// mapping. Each destination pixel samples the unrotated copy at its rotated position, and
        /// samples outside the texture become transparent.
        /// </summary>
        public static void RotateColor(Color32[] colors, Texture2D texture2D, float angle)
        {
            int width = texture2D.width;
            int height = texture2D.height;
            // cX, cY is where the destination corner (0, 0) maps in the source; xX1/xY1 and
            // xX2/xY2 are the source steps for one destination column and one destination row.
            float cX = RotX(angle, (-width) / 2f, (-height) / 2f) + width / 2f;
            float cY = RotY(angle, (-width) / 2f, (-height) / 2f) + height / 2f;

            float xX1 = RotX(angle, 1, 0);
            float xY1 = RotY(angle, 1, 0);
            float xX2 = RotX(angle, 0, 1);
            float xY2 = RotY(angle, 0, 1);

            int x, y;
            // The half-step offset, together with the row step added before the first sample,
            // makes each sample land on a pixel center. At angle 0, curX starts at 0.5 and curY at
            // -0.5, so pixel (0, 0) samples (0.5, 0.5) and the image is unchanged.
            float curX = cX + (xX1 - xX2) * 0.5f;
            float curY = cY + (xY1 - xY2) * 0.5f;

            // Snapshot of the original pixels, so reads are not affected by writes already made to
            // colors in this pass.
            Color32[] clear = new Color32[colors.Length];
            colors.CopyTo(clear, 0);

            for (x = 0; x < width; x++)
            {
                float curY2 = curY;
                float curX2 = curX;
                for (y = 0; y < height; y++)
                {
                    curX2 += xX2;
                    curY2 += xY2;

                    if (curX2 >= 0 && curX2 < width && curY2 >= 0 && curY2 < height)
                    {
                        colors[GetColourIndex((int)Mathf.Floor(x), (int)Mathf.Floor(y), width)] = clear[GetColourIndex((int)Mathf.Floor(curX2), (int)Mathf.Floor(curY2), width)];

                    }
                    else
                    {
                        colors[GetColourIndex((int)Mathf.Floor(x), (int)Mathf.Floor(y), width)] = Color.clear;
                    }
                }
                curX += xX1;
                curY += xY1;
            }
        }

        /// <summary>
        /// Same inverse-mapped rotation as RotateColor, but it reads through GetPixel from the
        /// source texture and writes a new texture, leaving tex untouched.
        /// </summary>
        public static Texture2D RotateTexture(Texture2D tex, float angle)
        {
            Texture2D outTex = new Texture2D(tex.width, tex.height);
            outTex.filterMode = tex.filterMode;
            int width = tex.width;
            int height = tex.height;

            float cX = RotX(angle, (-width)/2f, (-height)/2f) + width/2f;
            float cY = RotY(angle, (-width) / 2f, (-height) / 2f) + height / 2f;

            float xX1 = RotX(angle, 1, 0);
            float xY1 = RotY(angle, 1, 0);
            float xX2 = RotX(angle, 0, 1);
            float xY2 = RotY(angle, 0, 1);

            int x, y;
            float curX = cX + (xX1 - xX2) * 0.5f;
            float curY = cY + (xY1 - xY2) * 0.5f;

            for (x = 0; x < width; x++)
            {
                float curY2 = curY;
                float curX2 = curX;
                for (y = 0; y < height; y++)
                {
                    curX2 += xX2;
                    curY2 += xY2;

                    outTex.SetPixel((int)Mathf.Floor(x), (int)Mathf.Floor(y), GetPixel(tex, curX2, curY2));
                }
                curX += xX1;
                curY += xY1;
            }
            outTex.Apply();

            return outTex;
        }

        

        /// <summary>
        /// Floors the sample position and returns transparent when it falls outside the texture;
        /// otherwise it returns the array pixel at that spot.
        /// </summary>
        private static Color GetPixel(Color32[] colors, float x, float y, Texture2D tex)
        {
            Color returnColor;

            int tempX = ((int)Mathf.Floor(x));
            int tempY = ((int)Mathf.Floor(y));

            if (tempX >= tex.width || tempX < 0 || tempY >= tex.height || tempY < 0)
            {
                returnColor = Color.clear;
            }
            else
            {
                returnColor = colors[GetColourIndex(tempX, tempY, tex.width)];
            }

            return returnColor;
        }

        /// <summary>
        /// Texture-reading counterpart of the array overload, with the same flooring and the same
        /// transparent result outside the bounds.
        /// </summary>
        private static Color GetPixel(Texture2D tex, float x, float y)
        {
            Color returnColor;

            int tempX = ((int)Mathf.Floor(x));
            int tempY = ((int)Mathf.Floor(y));

            if (tempX >= tex.width || tempX < 0 || tempY >= tex.height || tempY < 0)
            {
                returnColor = Color.clear;
            }
            else
            {
                returnColor = tex.GetPixel((int)Mathf.Floor(x), (int)Mathf.Floor(y));
            }

            return returnColor;
        }

        /// <summary>
        /// Angle is in degrees and the rotation is counterclockwise: RotX(90, 1, 0) is about 0 and
        /// RotY(90, 1, 0) is 1, turning the x axis onto the y axis.
        /// </summary>
        static float RotX(float angle, float x, float y)
        {
            float cos = Mathf.Cos(angle / 360f * Mathf.PI * 2);
            float sin = Mathf.Sin(angle / 360f * Mathf.PI * 2);
            return (x * cos + y * (-sin));
        }

        static float RotY(float angle, float x, float y)
        {
            float cos = Mathf.Cos(angle / 360f * Mathf.PI * 2);
            float sin = Mathf.Sin(angle / 360f * Mathf.PI * 2);
            return (x * sin + y * (cos));
        }

        /// <summary>
        /// Selects the sampling branch in ResizeTexture; a value outside these three leaves
        /// destination pixels as the default Color, transparent black.
        /// </summary>
        public enum ImageFilterMode
        {
            Nearest = 0,
            Biliner = 1,
            Average = 2
        }
    }
}
