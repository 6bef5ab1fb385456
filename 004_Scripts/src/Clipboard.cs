/*
 * Static clipboard that keeps one value for each type. The key is the generic argument T, not the
 * runtime type, so Copy<object>(s) can't be read with Paste<string>(). The static constructor
 * subscribes to sceneLoaded, so every stored value is dropped on each scene load after the class
 * is first used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MiriNor
{
    public static class Clipboard
    {
        static Dictionary<Type, object> clipdic;
        /// <summary>
        /// Shared scratch field that each call overwrites. Its value has no meaning between calls.
        /// </summary>
        static Type t;

        static Clipboard()
        {
            clipdic = new Dictionary<Type, object>();

            SceneManager.sceneLoaded += SceneLoaded;
        }

        private static void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Clear();
        }

        public static void Copy<T>(T value)
        {
            t = typeof(T);

            if (clipdic.ContainsKey(t))
            {
                clipdic[t] = value;
            }
            else
            {
                clipdic.Add(t, value);
            }
        }

        public static bool HasValue<T>()
        {
            t = typeof(T);

            if (clipdic.ContainsKey(t))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true for a stored value even when that value is itself default(T), which Paste
        /// alone can't tell apart from "nothing stored".
        /// </summary>
        public static bool HasValue<T>(out T value)
        {
            if (HasValue<T>())
            {
                // The value was stored under typeof(T) by Copy<T>, so this cast matches.
                value = (T)clipdic[typeof(T)];
                return true;
            }
            else
            {
                value = default(T);
                return false;
            }
        }

        public static T Paste<T>()
        {
            t = typeof(T);
            if (clipdic.ContainsKey(t))
            {
                return (T)clipdic[t];
            }
            else
            {
                // A missing entry returns default(T), for example null or 0, instead of throwing.
                return default(T);
            }
        }

        public static void Clear()
        {
            clipdic.Clear();
        }
        
        public static void Clear<T>()
        {
            Clear(typeof(T));
        }

        public static void Clear(Type type)
        {
            if (clipdic.ContainsKey(type))
            {
                clipdic.Remove(type);
            }
        }
    }
}
