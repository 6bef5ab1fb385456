/*
 * Queues analytics events, saves the queue through SaveManager after every addition and every
 * successful send, and posts the whole queue as JSON to an events endpoint. The static constructor
 * loads the queue and hooks scene changes. Each scene change restarts a loop that sends pending
 * events every 60 seconds if any exist. Events leave the queue only after a successful post, so a
 * failed send is retried on a later tick.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using MiriNor.MHE;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using MiriNor;
using Newtonsoft.Json;

namespace CustomNamespace
{
    public static class EventStack
    {
        private const string fileName = "eventstack";
        private static SavedEvents events = new SavedEvents();
        private static Coroutine behaviourRoutine;
        /// <summary>
        /// This value is sent in the X-API-KEY header on every post, and Set_APIKeyValue replaces
        /// it.
        /// </summary>
        private static string HeaderApiKeyValue = "YOUR_API_KEY";

        
        static EventStack()
        {
            SaveManager.Do_Load(fileName, ref events);
            // Falls back to an empty queue when loading leaves the reference null.
            events ??= new SavedEvents();
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += on_SceneChange;
        }

        public static void Set_APIKeyValue(string value)
        {
            HeaderApiKeyValue = value;
        }
        
        public static void Do_AddEvent(MHEvent mhEvent)
        {
            events.savedEvents.Add(mhEvent);
         
            do_Save();
        }

        public static void Do_AddEvent(string type, string description, IEnumerable<EventValue> values)
        {
            var newEvent = new MHEvent
            {
                Type = type,
                Description = description,
                Values = values
            };
            
            Do_AddEvent(newEvent);
        }
        
        private static void do_Save()
        {
            SaveManager.Do_Save(fileName, events);
        }

        private static void  do_SendEvents()
        {
            Coroutines.PlayCoroutine(routine_Post());
        }
        
        private static void  on_SceneChange(Scene arg0, Scene arg1)
        {
            // Stopping the old loop first keeps a single loop running across scene loads.
            Coroutines.StopCoroutine(behaviourRoutine);
            behaviourRoutine = Coroutines.PlayCoroutine(routine_Behaviour());
        }

        private static System.Collections.IEnumerator routine_Behaviour()
        {
            var waitGap = new WaitForSeconds(60);

            while (true)
            {
                yield return waitGap;
                
                // With an empty queue the loop keeps waiting instead of posting.
                if (events.savedEvents.Count == 0) { continue; }
                
                do_SendEvents();
            }
            
            // ReSharper disable once IteratorNeverReturns
        }
        
        private static System.Collections.IEnumerator routine_Post()
        {
            // A snapshot is sent, so events added during the request stay queued and are not
            // removed on success.
            var eventsToSend = events.savedEvents.ToArray();

            var form = new WWWForm();
            // All events go as one JSON array in a form field named events.
            form.AddField("events", JsonConvert.SerializeObject(eventsToSend));
            
            using (var request = UnityWebRequest.Post(
                       "https://events.analytics.example/event", form))
            {    
                request.SetRequestHeader("Accept", "application/json");
                request.SetRequestHeader("X-API-KEY", HeaderApiKeyValue);
                
                yield return request.SendWebRequest();

                switch (request.result)
                {
                    // Any failure only logs a warning and leaves every event queued.
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogWarning("Unable to send events");
                        break;
                    
                    case UnityWebRequest.Result.Success:
                        // Only the snapshot's events are removed, and later additions remain for
                        // the next tick.
                        for (var index = 0; index < eventsToSend.Length; index++)
                        {
                            if (!events.savedEvents.Contains(eventsToSend[index])) { continue; }
                            
                            events.savedEvents.Remove(eventsToSend[index]);
                        }
                        
                        do_Save();
                        
                        // When nothing is left, the loop stops until the next scene change starts
                        // it again.
                        if (events.savedEvents.Count == 0)
                        {
                            Coroutines.StopCoroutine(behaviourRoutine);
                        }
                        break;
                }
            }
        }
    }
}
