/*
 * Stateless helpers for collections, arrays, delegates, randomness, the clipboard and destroying
 * game objects. They share no state, so they can be called in any order.
 */
using MiriNor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
	public static class FrankUtility
	{
		/// <summary>
		/// A null collection counts as empty. Count() may enumerate the whole sequence to find its
		/// size.
		/// </summary>
		public static bool Get_IsEmptyCollection<T>(this IEnumerable<T> collection) => collection == null || collection.Count() == 0;

		/// <summary>
		/// The combined action invokes each action in order and skips null entries.
		/// </summary>
		public static Action Get_CombineActions(params Action[] actions) => delegate { foreach (var action in actions) action?.Invoke(); };

		public static int Get_CoinFlip() => FrankRandom.Get_CoinFlip() ? 1 : -1;

		/// <summary>
		/// A null target simply takes the toAdd array itself. Otherwise a new array holds the old
		/// items followed by the added ones, so [1,2] plus [3] gives [1,2,3].
		/// </summary>
		public static void Do_AddToArray<T>(ref T[] array, params T[] toAdd)
		{
			if (array == null)
			{
				array = toAdd;
				return;
			}
			
			if (toAdd == null) return;

			var newArray = new T[array.Length + toAdd.Length];
			for (int i = 0; i < array.Length; i++)
				newArray[i] = array[i];
			for (int i = 0; i < toAdd.Length; i++)
				newArray[array.Length + i] = toAdd[i];

			array = newArray;
		}

		public static void Do_RandomizeList<T>(ref List<T> list)
		{
			if (list == null) return;

			// Fisher–Yates shuffle: walking from the end, each slot swaps with a random index in
			// 0..i inclusive, because the int Random.Range excludes its upper bound.
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
		}

		public static void Do_Copy(string value) => GUIUtility.systemCopyBuffer = value;

		public static void Do_KillChildren(this Transform parent)
		{
			foreach (Transform child in parent)
			{
				// Deactivating first hides the object at once, since Destroy only takes effect at
				// the end of the frame.
				child.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		public static void Do_KillObjects<T>(this IEnumerable<T> components) where T : MonoBehaviour
		{
			foreach (var component in components)
			{
				component.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(component.gameObject);
			}
		}
	}
}
