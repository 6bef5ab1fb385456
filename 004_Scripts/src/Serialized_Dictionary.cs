/*
 * Lets Unity serialize a dictionary by mirroring it into a list of key/value pairs. At runtime
 * every read and write goes to the non-serialized Dictionary, while the serialization callbacks
 * copy it into the items list before saving and rebuild it from that list after loading. Pairs
 * with a null or repeated key are flagged duplicateKey, left out of the dictionary, and kept in
 * the list across saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;



namespace MiriNor
{
	[Serializable]
	public class SerializedPair<TKey, TValue> : IComparable<SerializedPair<TKey, TValue>>
	{
		[SerializeField] public TKey key;
		[SerializeField] public TValue value;
		/// <summary>
		/// Set during deserialization for pairs that could not enter the dictionary;
		/// OnBeforeSerialize uses it to keep those pairs.
		/// </summary>
		[SerializeField] public bool duplicateKey;

		
		public SerializedPair(TKey key, TValue value) {
			this.key = key;
			this.value = value;
		}
		
		public void Deconstruct(out TKey outKey, out TValue outValue) {
			outKey = key;
			outValue = value;
		}
		
		/// <summary>
		/// Orders by key, trying generic IComparable first and then non-generic; keys with neither
		/// throw InvalidOperationException.
		/// </summary>
		public int CompareTo(SerializedPair<TKey, TValue> other) {
			if (this.key is IComparable<TKey> comparable)
				return comparable.CompareTo(other.key);
			if (this.key is IComparable nonComparable)
				return nonComparable.CompareTo(other.key);
			throw new InvalidOperationException($"Cannot compare {typeof(TKey)}");
		}
	}
	
	
	[Serializable]
	public class SerializedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ISerializationCallbackReceiver
	{
		[SerializeField]
		List<SerializedPair<TKey, TValue>> items = new List<SerializedPair<TKey,TValue>>();

		[NonSerialized]
		Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
		
		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
			// Take a copy of items with duplicate keys
			var duplicates = items
				.Select((m, i) => (i, m))
				.Where(m => m.m.duplicateKey)
				.ToArray();

			// Rebuilding from the dictionary makes runtime adds and removes show up in the saved
			// list, in the dictionary's enumeration order.
			items.Clear();

			// Re-populate the items from the dictionary
			items.AddRange(dictionary.Select(pair => new SerializedPair<TKey, TValue>(pair.Key, pair.Value)));

			// Insert duplicate items back in
			foreach (var (index, pair) in duplicates) {
				// Duplicates return to their old index, clamped to the end; e.g. a duplicate at
				// index 4 with 2 rebuilt items is inserted at index 2.
				items.Insert(Math.Min(index, items.Count), pair);
			}
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			dictionary.Clear();
			
			foreach (var pair in items) {
				var key = pair.key;
				// The first pair with a given key wins; later pairs with that key, and null keys,
				// are only flagged.
				var canAdd = key != null && !dictionary.ContainsKey(key);
				if (canAdd)
				{
					dictionary.Add(key, pair.value);
				}

				pair.duplicateKey = !canAdd;
			}
		}

		/// <summary>
		/// The IDictionary members below forward to the runtime dictionary, so changes reach the
		/// items list at the next serialization.
		/// </summary>
		public void Add(TKey key, TValue value) {
			((IDictionary<TKey, TValue>)dictionary).Add(key, value);
		}

		public bool ContainsKey(TKey key) {
			return ((IDictionary<TKey, TValue>)dictionary).ContainsKey(key);
		}

		public bool Remove(TKey key) {
			return ((IDictionary<TKey, TValue>)dictionary).Remove(key);
		}

		public bool TryGetValue(TKey key, out TValue value) {
			return ((IDictionary<TKey, TValue>)dictionary).TryGetValue(key, out  value);
		}

		public TValue this[TKey key] {
			get {
				return ((IDictionary<TKey, TValue>)dictionary)[key];
			}
			set {
				((IDictionary<TKey, TValue>)dictionary)[key] = value;
			}
		}

		public ICollection<TKey> Keys {
			get {
				return ((IDictionary<TKey, TValue>)dictionary).Keys;
			}
		}

		public ICollection<TValue> Values {
			get {
				return ((IDictionary<TKey, TValue>)dictionary).Values;
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			return ((IEnumerable<KeyValuePair<TKey, TValue>>)dictionary).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public void Add(KeyValuePair<TKey, TValue> item) {
			((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Add(item);
		}

		public void Clear() {
			((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item) {
			return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			((ICollection<KeyValuePair<TKey, TValue>>)dictionary).CopyTo(array, arrayIndex);
		}

		public bool Remove(KeyValuePair<TKey, TValue> item) {
			return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Remove(item);
		}

		public int Count {
			get {
				return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Count;
			}
		}

		public bool IsReadOnly {
			get {
				return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).IsReadOnly;
			}
		}
	}
}
