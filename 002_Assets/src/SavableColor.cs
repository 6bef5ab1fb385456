/*
 * Saves an RGB color as three ints, each channel times 100 and rounded, so (1, 0.25, 0) is stored
 * as {100,25,0} and loads back with alpha 1. Alpha is never saved. A color with alpha 0 counts as
 * "no color" and is stored with -1 in the first slot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL{
    public class SavableColor : SavableArray_Int {
        public const float saveMultiplier = 100f;
        public const float loadMultiplier = 0.01f;
        private const int nullValue = -1;
        public SavableColor(string key) : base(key, new int[]{nullValue,0,0}){}
        public SavableColor(string key,Color defaultValue) : base(key,Get_IntArray(defaultValue)){}

        /// <summary>
        /// Unlike the base null check, this also treats a null array, an array not holding exactly
        /// three entries, or a first entry of -1 as no color.
        /// </summary>
        public bool isNull{get{return Get_IsNull(value);}}
        public Color colorValue
        {
            get{return Get_Color(value);}
            set{
                if(Get_IsNullColor(value)){
                    // The one-element array still reads as no color, because Get_IsNull rejects
                    // any length other than three.
                    this.value = new int[]{nullValue};
                    return;
                }
                this.value = Get_IntArray(value);
                }
        }
        public static Color Null{get{return new Color(0,0,0,0);}}
        public static int[] Get_IntArray(Color color){
            if(color.a == 0) return new int[]{-1,0,0};
            return new int[]{
                    Mathf.RoundToInt(color.r*saveMultiplier),
                    Mathf.RoundToInt(color.g*saveMultiplier),
                    Mathf.RoundToInt(color.b*saveMultiplier)
                    };
        }
        public static bool Get_IsNull(IEnumerable<int> array){
            return array == null || array.Count() != 3 || array.First() == nullValue;
        }
        public static Color Get_Color(IEnumerable<int> array){
            if(Get_IsNull(array)) return Null;
            return new Color(
                array.ElementAt(0)*loadMultiplier,
                array.ElementAt(1)*loadMultiplier,
                array.ElementAt(2)*loadMultiplier,
                1);
        }
        public static bool Get_IsNullColor(Color color){
            return color.a == 0;
        }

    }
}
