/*
 * Random helpers built on one shared System.Random: Fisher–Yates shuffles (a copying one for any
 * sequence and in-place ones for arrays and lists), a coin flip and a uniform pick among
 * arguments. Null or empty inputs give empty results, except Get_RandomEntry, which logs and
 * returns default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace MiriNor
{
    public static class FrankRandom
    {
        static System.Random rng = new System.Random();

        public static T[] Do_Shuffle<T>(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return new T[0];
            }

            if (collection.Count() == 0)
            {
                return new T[0];
            }

            T[] array = collection.ToArray();
            int n = collection.Count();

            // Next(n--) picks k in 0..n-1, then n names the last unshuffled slot, which is swapped
            // with k; for three items k comes from 0..2 for slot 2, then 0..1 for slot 1.
            while (n > 1)
            {
                int k = rng.Next(n--);

                T temp = array[n];
                array[n] = array[k];
                array[k] = temp;
            }

            return array;
        }

        public static void Do_ShuffleArray<T>(ref T[] array)
        {
            if (array == null)
            {
                // A null array is replaced through the ref with an empty one, so the caller never
                // gets null back.
                array = new T[0];
            }

            if (array.Length == 0)
            {
                return;
            }

            int n = array.Length;

            while (n > 1)
            {
                int k = rng.Next(n--);

                T temp = array[n];
                array[n] = array[k];
                array[k] = temp;
            }
        }

        public static void Do_ShuffleList<T>(ref List<T> list)
        {
            if (list == null)
            {
                list = new List<T>();
            }

            if (list.Count == 0)
            {
                return;
            }

            int n = list.Count;

            while (n > 1)
            {
                int k = rng.Next(n--);

                T temp = list[n];
                list[n] = list[k];
                list[k] = temp;
            }
        }

        public static bool Get_CoinFlip()
        {
            return rng.Next(2) == 0;
        }

        public static T Get_RandomEntry<T>(params T[] options)
        {
            if (options == null || options.Length == 0)
            {
                Debug.LogError("Invalid options");
                return default;
            }

            int choice = rng.Next(options.Length);
            return options[choice];
        }
    }
}
