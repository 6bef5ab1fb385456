/*
 * Stores values under three keys as nested levels: the outer set holds one entry per key3, each of
 * those holds one entry per key2, and each of those holds leaf entries per key1. Lookups and
 * inserts scan each level linearly, match keys with Equals and descend into the first match. The
 * count is the sum of all leaves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MiriNor
{
 public class MultiKeyDict <K3, K2, K1, V> : IMultiKeyDict
 {
  /// <summary>
  /// The entry classes do not override Equals or GetHashCode, so this HashSet compares entries by
  /// reference, and key matching is done by the loops below.
  /// </summary>
  private HashSet<MultiKeyDictEntry<K3, K2, K1, V>> entries;
  
  public MultiKeyDict()
  {
   entries = new HashSet<MultiKeyDictEntry<K3, K2, K1, V>>();
  }
  
  public int Get_Count()
  {
   int count = 0;

   foreach (MultiKeyDictEntry<K3, K2, K1, V> entry in entries)
   {
    count += entry.Get_Count();
   }
   
   return count;
  }
  
  public bool Get_ContainsValue(K3 key3, K2 key2, K1 key1)
  {
   return Get_Value(key3, key2, key1, out _);
  }
  
  /// <summary>
  /// A missing key combination returns default(V), which looks the same as a stored default; the
  /// bool overload tells the two apart.
  /// </summary>
  public V Get_Value(K3 key3, K2 key2, K1 key1)
  {
   Get_Value(key3, key2, key1, out V value);

   return value;
  }
  
  public bool Get_Value(K3 key3, K2 key2, K1 key1, out V value)
  {
   foreach (MultiKeyDictEntry<K3, K2, K1, V> entry in entries)
   {
    if (entry.Key.Equals(key3))
    {
     return entry.Get_Value(key2, key1, out value);
    }
   }

   value = default;
   return false;
  }
  
  /// <summary>
  /// Returns false only when all three keys already exist and replaceValueIfKeysExist is false, in
  /// which case the old value is kept; adding (a,b,c) twice keeps the first value unless replacing.
  /// </summary>
  public bool Do_AddValue(K3 key3, K2 key2, K1 key1, V value, bool replaceValueIfKeysExist = false)
  {
   foreach (MultiKeyDictEntry<K3, K2, K1, V> entry in entries)
   {
    if (entry.Key.Equals(key3))
    {
     return entry.Do_AddValue(key2, key1, value, replaceValueIfKeysExist);
    }
   }

   // A new outer entry starts empty, so the nested add cannot collide, and true is returned.
   MultiKeyDictEntry<K3, K2, K1, V> newEntry = new MultiKeyDictEntry<K3, K2, K1, V>(key3);
   newEntry.Do_AddValue(key2, key1, value, replaceValueIfKeysExist);
   entries.Add(newEntry);
   
   return true;
  }
 }
 
 public class MultiKeyDictEntry <K3, K2, K1, V> : IMultiKeyDict
 {
  public K3 Key;
  public HashSet<MultiKeyDictEntry<K2, K1, V>> Entries;

  public MultiKeyDictEntry (K3 key)
  {
   Key = key;
   Entries = new HashSet<MultiKeyDictEntry<K2, K1, V>>();
  }
  
  public int Get_Count()
  {
   int count = 0;

   foreach (MultiKeyDictEntry<K2, K1, V> entry in Entries)
   {
    count += entry.Get_Count();
   }
   
   return count;
  }
  
  public bool Get_Value(K2 key2, K1 key1, out V value)
  {
   foreach (MultiKeyDictEntry<K2, K1, V> entry in Entries)
   {
    if (entry.Key.Equals(key2))
    {
     return entry.Get_Value(key1, out value);
    }
   }

   value = default;
   return false;
  }
  
  public bool Do_AddValue(K2 key2, K1 key1, V value, bool replaceValueIfKeysExist)
  {
   foreach (MultiKeyDictEntry<K2, K1, V> entry in Entries)
   {
    if (entry.Key.Equals(key2))
    {
     return entry.Do_AddValue(key1, value, replaceValueIfKeysExist);
    }
   }

   MultiKeyDictEntry<K2, K1, V> newEntry = new MultiKeyDictEntry<K2, K1, V>(key2);
   newEntry.Do_AddValue(key1, value, replaceValueIfKeysExist);
   Entries.Add(newEntry);
   
   return true;
  }
 }
 
 public class MultiKeyDictEntry <K2, K1, V> : IMultiKeyDict
 {
  public K2 Key;
  public HashSet<MultiKeyDictEntry<K1, V>> Entries;

  public MultiKeyDictEntry (K2 key)
  {
   Key = key;
   Entries = new HashSet<MultiKeyDictEntry<K1, V>>();
  }
  
  /// <summary>
  /// Each leaf counts as one, so this equals the number of key1 entries under this key2.
  /// </summary>
  public int Get_Count()
  {
   return Entries.Count;
  }
  
  public bool Get_Value(K1 key1, out V value)
  {
   foreach (MultiKeyDictEntry<K1, V> entry in Entries)
   {
    if (entry.Key.Equals(key1))
    {
     value = entry.Value;
     return true;
    }
   }

   value = default;
   return false;
  }
  
  public bool Do_AddValue(K1 key1, V value, bool replaceValueIfKeysExist)
  {
   foreach (MultiKeyDictEntry<K1, V> entry in Entries)
   {
    if (entry.Key.Equals(key1))
    {
     if (replaceValueIfKeysExist)
     {
      entry.Value = value;
      return true;
     }

     return false;
    }
   }

   // A leaf holds a mutable Value, so a later replace rewrites it instead of adding a second leaf.
   Entries.Add(new MultiKeyDictEntry<K1, V>(key1, value));
   return true;
  }
 }
 
 public class MultiKeyDictEntry <K1, V> : IMultiKeyDict
 {
  public K1 Key;
  public V Value;

  public MultiKeyDictEntry (K1 key, V value)
  {
   Key = key;
   Value = value;
  }

  public int Get_Count()
  {
   return 1;
  }
 }
}
