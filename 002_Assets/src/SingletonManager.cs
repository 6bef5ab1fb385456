/*
 * Generic base for a singleton that spawns, tracks and destroys MonoBehaviour instances cloned
 * from a serialized prefab array. A subclass supplies get_PrefabKey to choose a key from save
 * data; do_Instantiate resolves that key to a prefab, clones it under this object's transform,
 * records it in instances and has it read the save data. Lookups by ID, counts and predicate
 * filters all run over that one instances list, and the destroy methods remove entries from it as
 * well as making each instance self-destruct.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public abstract class SingletonManager<M, I> : Singleton<M> where M : MonoBehaviour where I:MonoBehaviour, IAddressable, IReadWriteSaveData, IIdentifiable, IDestructable
    {
        /// <summary>
        /// Predicate for the counting and filtering methods; return true to include an instance.
        /// </summary>
        public delegate bool ConditionCheck(I instance);
        
        [SerializeField]
        private I[] prefabs;
        
        protected List<I> instances = new List<I>();

        //------------------------------------------------------------------------/
        // Read/Write
        //------------------------------------------------------------------------/
        protected abstract string get_PrefabKey(SaveFileData saveData);

        //------------------------------------------------------------------------/
        // Getters
        //------------------------------------------------------------------------/
        public int Get_InstanceCount()
        {
            return instances.Count;
        }

        public bool Get_Instance(ID id, out I instance)
        {
            return ID.Get_Match(id, instances, out instance);
        }

        public bool Get_Instance<T>(ID id, out T instance) where T:I
        {
            // The match is cast with as, so an instance that exists under this ID but is not a T
            // yields null and false, the same as no match.
            if (!ID.Get_Match(id, instances, out I baseInstance))
            {
                instance = null;
                return false;
            }

            instance = baseInstance as T;
            return instance != null;
        }

        public IEnumerable<I> Get_Instances()
        {
            // Returns the live list, not a copy, so destroying instances while enumerating this
            // result changes the list under the enumerator.
            return instances;
        }

        public int Get_CustomCount(ConditionCheck conditionCheck)
        {
            int count = 0;
            foreach (I instance in instances)
            {
                if (!conditionCheck(instance))
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        public IEnumerable<I> Get_Instances(ConditionCheck conditionCheck)
        {
            // Collects into a new list, so callers can destroy the returned instances while
            // iterating it without disturbing the live list's enumeration.
            List<I> matchingInstances = new List<I>();
            foreach (I instance in instances)
            {
                if (!conditionCheck(instance))
                {
                    continue;
                }

                matchingInstances.Add(instance);
            }

            return matchingInstances;
        }

        //------------------------------------------------------------------------/
        // Public Despawn Methods
        //------------------------------------------------------------------------/
        public virtual void Do_DestroyInstance(I instance)
        {
            if (instance == null) return;
            
            // Dropped from tracking before it self-destructs, so later lookups and counts no
            // longer see it.
            instances.Remove(instance);
            instance.Do_SelfDestruct();
        }

        //------------------------------------------------------------------------/
        // Protected Spawn Methods
        //------------------------------------------------------------------------/
        protected bool get_Prefab(string prefabKey, out I prefab)
        {
            if (string.IsNullOrWhiteSpace(prefabKey))
            {
                Debug.LogError("Empty prefab key");
                prefab = null;
                return false;
            }
            
            foreach (I modelPrefab in prefabs)
            {
                // The first prefab whose own key equals prefabKey is chosen, so a duplicate key
                // later in the array is never reached.
                if (modelPrefab.Get_PrefabKey().Equals(prefabKey))
                {
                    prefab = modelPrefab;
                    return true;
                }
            }

            Debug.LogError("Could not find prefab: " + prefabKey);
            prefab = null;
            return false;
        }

        protected virtual void do_DestroyInstances()
        {
            foreach (I instance in instances)
            {
                instance.Do_SelfDestruct();
            }
            
            // Cleared once after the loop, because removing entries inside the foreach would break
            // its enumeration.
            instances.Clear();
        }

        protected virtual I do_Instantiate(SaveFileData saveData)
        {
            string prefabKey = get_PrefabKey(saveData);
            if (!get_Prefab(prefabKey, out I prefab))
            {
                // get_Prefab has already logged the blank or unknown key; callers receive null and
                // nothing is tracked.
                return null;
            }
            
            return do_Instantiate(saveData, prefab);
        }

        protected virtual I do_Instantiate(SaveFileData saveData, I prefab)
        {
            // [ INITIALIZE ]
            I instance = Instantiate(prefab, transform);
            // Added to instances before Do_ReadData runs, so the instance is already tracked while
            // it loads its data.
            instances.Add(instance);
            instance.Do_ReadData(saveData);

            return instance;
        }
    }
}
