/*
 * ScreenshotOption describes a camera shot: a weight, a photo type, an optional building, a
 * position, a rotation and a zoom. It also keeps a static registry of IScreenshotable sources.
 * Get_RandomOption asks every registered source for an option and picks one with probability
 * proportional to its weight.
 */
using MiriNor;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using NaughtyAttributes;
using System;

namespace SELTAVEL
{
    public class ScreenshotOption
    {
        public enum PhotoType { NONE, LookAtPoint }

        public int weight;
        public PhotoType photoType;
        public GridBuilding building; 
        public Vector3 position;
        public int rotation;
        public float zoomPercentage;

        public ScreenshotOption(int weight, GridBuilding building, Vector3 position, int rotation, float zoomPercentage)
        {
            this.weight = weight;
            this.building = building;
            this.position = position;
            this.rotation = rotation;
            this.zoomPercentage = zoomPercentage;
        }

        /// <summary>
        /// Options built with a photo type always get weight 1.
        /// </summary>
        public ScreenshotOption(PhotoType photoType, GridBuilding building, Vector3 position, int rotation, float zoomPercentage) : this(1, building, position, rotation, zoomPercentage)
        {
            this.photoType = photoType;
        }

        /// <summary>
        /// With no building, photoType stays NONE, the enum's default first member. The constructor
        /// at 682 leaves it NONE as well.
        /// </summary>
        public ScreenshotOption(int weight, Vector3 position, int rotation, float zoomPercentage)
        {
            this.weight = weight;
            this.building = null;
            this.position = position;
            this.rotation = rotation;
            this.zoomPercentage = zoomPercentage;
        }

        /// <summary>
        /// This list is shared by all code. Add does not check for duplicates, and Remove drops one
        /// occurrence.
        /// </summary>
        static List<IScreenshotable> screenshotables = new List<IScreenshotable>();
        public static void Do_AddScreenshotable(IScreenshotable screenshotable)
        {
            screenshotables.Add(screenshotable);
        }
        public static void Do_RemoveScreenshotable(IScreenshotable screenshotable)
        {
            if (screenshotables.Contains(screenshotable))
            {
                screenshotables.Remove(screenshotable);
            }
        }

        public static ScreenshotOption Get_RandomOption()
        {
            int enables = 0;
            List<ScreenshotOption> enabledOptions = new List<ScreenshotOption>();
            for (int i = 0; i < screenshotables.Count; i++)
            {
                if (screenshotables[i] != null)
                {
                    ScreenshotOption o = screenshotables[i].Get_ScreenshotOption();
                    // Null sources, null options and zero-weight options are all left out of the
                    // draw.
                    if (o != null && o.weight != 0)
                    {
                        enabledOptions.Add(o);
                        enables += o.weight;
                    }
                }
            }
            if (enables == 0)
            {
                Debug.LogError("No screenshot options");
                return null;
            }

            // Range with int arguments excludes the upper bound. For example, weights 3, 1 and 2
            // give a total of 6 and a draw from 0 to 5. A draw of 4 fails 4<3 and becomes 1, fails
            // 1<1 and becomes 0, then passes 0<2, so the third option is chosen.
            int random = UnityEngine.Random.Range(0, enables);
            for (int r = 0; r < enabledOptions.Count; r++)
            {
                if (random < enabledOptions[r].weight)
                {
                    return enabledOptions[r];
                }
                random -= enabledOptions[r].weight;
            }
            Debug.LogError("Incorrect weight calculation");
            return null;
        }
    }
}
