/*
 * Central update loop that calls On_ManagedUpdate on registered objects in three priority buckets,
 * First through Third, every frame. Objects come from the inspector arrays in Awake or are added
 * at runtime through Do_AddUpdate.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace MiriNor
{
 /// <summary>
 /// Makes this component's Awake and Update run before those of scripts using the default execution
 /// order.
 /// </summary>
 [DefaultExecutionOrder(-1)]
 public class UpdateManager : Singleton<UpdateManager>
 {
  public enum Priority { First = 0, Second = 1, Third = 2 }
  
  [SerializeField, OnValueChanged("TypeCheckFirst")] private MonoBehaviour[] firstPriority;
  [SerializeField, OnValueChanged("TypeCheckSecond")] private MonoBehaviour[] secondPriority;
  [SerializeField, OnValueChanged("TypeCheckThird")] private MonoBehaviour[] thirdPriority;
  
  private HashSet<IManagedUpdate>[] managedUpdates;

  protected override void Awake()
  {
   base.Awake();
   
   managedUpdates = new HashSet<IManagedUpdate>[]
   {
    new HashSet<IManagedUpdate>(),
    new HashSet<IManagedUpdate>(),
    new HashSet<IManagedUpdate>()
   };
   
   do_TypeConvert(Priority.First, ref firstPriority);
   do_TypeConvert(Priority.Second, ref secondPriority);
   do_TypeConvert(Priority.Third, ref thirdPriority);
  }
  
  public void Do_AddUpdate(IManagedUpdate update, Priority priority)
  {
   // The enum values 0 to 2 index the bucket array; adding the same object twice to one bucket has
   // no effect.
   managedUpdates[(int)priority].Add(update);
  }

  public bool Do_RemoveUpdate(IManagedUpdate update, Priority priority)
  {
   int p = (int)priority;
   return managedUpdates[p].Remove(update);
  }

  public bool Do_RemoveUpdate(IManagedUpdate update)
  {
   foreach (HashSet<IManagedUpdate> set in managedUpdates)
   {
    if(set.Remove(update))
     return true;
   }
   
   return false;
  }
  
  private void do_TypeConvert(Priority priority, ref MonoBehaviour[] behaviours)
  {
   int p = (int)priority;
   foreach (MonoBehaviour behaviour in behaviours)
   {
    // Inspector entries that do not implement IManagedUpdate are skipped without a warning.
    if (behaviour is IManagedUpdate update) managedUpdates[p].Add(update);
   }
  }
  
  private void Update()
  {
   foreach (HashSet<IManagedUpdate> set in managedUpdates)
   {
    // Iterating over a snapshot lets updates add or remove entries during the call; the call order
    // within a bucket is not defined.
    foreach (IManagedUpdate update in set.ToArray())
    {
     update.On_ManagedUpdate();
    }
   }
  }
 }
}
