/*
 * Creates and tracks the game's character instances and supplies their models and portraits. Every
 * Get_Character overload makes a new T, adds it to the shared characters list, sets its ID and
 * identity, and finds a model prefab by the identity's key. Overloads without a spawn time
 * instantiate the model now under this manager. The others hand the prefab to CharacterSpawner and
 * call onSpawned when the spawner reports the character. All tracked characters are destroyed at
 * end of day and on loading, and two in-game dates spawn a holiday visitor at start of day.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using UnityEngine.Serialization;

namespace SELTAVEL
{
    public class CharacterManager : Singleton<CharacterManager>, IStartOfDay, IEndOfDay
    {
        #region Inspector
        [SerializeField] private Texture2D placeHolderCharacterPortrait;
        /// <summary>
        /// Prefabs searched by Get_PrefabKey; the first with a matching key is used.
        /// </summary>
        [SerializeField] private CharacterModel[] modelPrefabs;
        #endregion
        
        #region Variables
        /// <summary>
        /// Every character made by Get_Character, until it is killed or the day ends.
        /// </summary>
        private List<CharacterInstance> characters = new List<CharacterInstance>();
        #endregion

        #region Public API
        #region Reading & Writing
        public void Do_ReadData(SaveFile saveFile)
        {
            // Loading clears all live characters; nothing is read from the save, and Do_WriteData
            // writes nothing either.
            do_DestroyCharacters();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            
        }
        #endregion
        
        #region Actions
        public T Get_Character<T>(CharacterIdentity characterIdentity) where T : CharacterInstance, new()
        {
            T character = new T();
            characters.Add(character);
            
            // Identity-based characters get ID.Null, while the customer and employee overloads
            // take the ID from their data.
            character.Do_SetID(ID.Null);
            character.Do_SetIdentity(characterIdentity);

            CharacterModel model = get_CharacterModelPrefab(characterIdentity.Get_PrefabKey());
            // The prefab is cloned under this manager's transform and reset before the character
            // gets it, so the model is ready when the method returns.
            model = Instantiate(model, transform);
            model.Do_ResetCharacter();
            character.Do_SetModel(model);
            return character;
        }
        
        public T Get_Character<T>(CharacterIdentity characterIdentity, GameTime spawnTime, Action<T> onSpawned) where T : CharacterInstance, new()
        {
            T character = new T();
            characters.Add(character);
            
            character.Do_SetID(ID.Null);
            character.Do_SetIdentity(characterIdentity);

            CharacterModel model = get_CharacterModelPrefab(characterIdentity.Get_PrefabKey());
            // The character is returned before the spawn happens; callers that need the model
            // should use onSpawned.
            Singleton<CharacterSpawner>.Instance.Do_SpawnCharacter(spawnTime, character, model, instance =>
            {
                onSpawned.Invoke(character);
            });
            return character;
        }
        
        public T Get_Character<T>(CharacterIdentity characterIdentity, Action<T> onSpawned) where T : CharacterInstance, new()
        { 
            // Uses a default GameTime for the spawn time and forwards to the timed overload.
            return Get_Character(characterIdentity, new GameTime(), onSpawned);
        }
        
        public T Get_Character<T>(CustomerData customer) where T : CharacterInstance, new()
        {
            T character = new T();
            characters.Add(character);
            
            character.Do_SetID(customer.Get_ID());
            // The identity is rebuilt from the customer's stored name, gender and variant, so the
            // variant decides the prefab key.
            CharacterIdentity characterIdentity = new CharacterIdentity(customer.CharacterName, customer.CharacterGender, customer.CharacterVariant);
            character.Do_SetIdentity(characterIdentity);

            CharacterModel model = get_CharacterModelPrefab(characterIdentity.Get_PrefabKey());
            model = Instantiate(model, transform);
            model.Do_ResetCharacter();
            character.Do_SetModel(model);
            return character;
        }
        
        public T Get_Character<T>(CustomerData customer, GameTime spawnTime, Action<T> onSpawned) where T : CharacterInstance, new()
        {
            T character = new T();
            characters.Add(character);
            
            character.Do_SetID(customer.Get_ID());
            CharacterIdentity characterIdentity = new CharacterIdentity(customer.CharacterName, customer.CharacterGender, customer.CharacterVariant);
            character.Do_SetIdentity(characterIdentity);

            CharacterModel model = get_CharacterModelPrefab(characterIdentity.Get_PrefabKey());
            Singleton<CharacterSpawner>.Instance.Do_SpawnCharacter(spawnTime, character, model, instance =>
            {
                onSpawned.Invoke(character);
            });
            return character;
        }
        
        public T Get_Character<T>(CustomerData customer, Action<T> onSpawned) where T : CharacterInstance, new()
        { 
            return Get_Character(customer, new GameTime(), onSpawned);
        }
        
        public T Get_Character<T>(EmployeeData employee) where T : CharacterInstance, new()
        {
            T character = new T();
            characters.Add(character);
            
            character.Do_SetID(employee.Get_ID());
            // Built the same way as for customers, from the employee's stored name, gender and
            // variant.
            CharacterIdentity characterIdentity = new CharacterIdentity(employee.CharacterName, employee.CharacterGender, employee.CharacterVariant);
            character.Do_SetIdentity(characterIdentity);

            CharacterModel model = get_CharacterModelPrefab(characterIdentity.Get_PrefabKey());
            model = Instantiate(model, transform);
            model.Do_ResetCharacter();
            character.Do_SetModel(model);
            return character;
        }
        
        public T Get_Character<T>(EmployeeData employee, GameTime spawnTime, Action<T> onSpawned) where T : CharacterInstance, new()
        {
            T character = new T();
            characters.Add(character);
            
            character.Do_SetID(employee.Get_ID());
            CharacterIdentity characterIdentity = new CharacterIdentity(employee.CharacterName, employee.CharacterGender, employee.CharacterVariant);
            character.Do_SetIdentity(characterIdentity);

            CharacterModel model = get_CharacterModelPrefab(characterIdentity.Get_PrefabKey());
            Singleton<CharacterSpawner>.Instance.Do_SpawnCharacter(spawnTime, character, model, instance =>
            {
                onSpawned.Invoke(character);
            });
            return character;
        }
        
        public T Get_Character<T>(EmployeeData employee, Action<T> onSpawned) where T : CharacterInstance, new()
        { 
            return Get_Character(employee, new GameTime(), onSpawned);
        }
        
        public Texture2D Get_CharacterPortrait(CharacterIdentity identity)
        {
            string prefabKey = identity.Get_PrefabKey();
            return Get_CharacterPortrait(prefabKey);
        }
        
        public Texture2D Get_CharacterPortrait(string prefabKey)
        {
            CharacterModel model = get_CharacterModelPrefab(prefabKey);
            // An unknown key falls back to the placeholder texture instead of a null portrait.
            if (model == null)
            {
                return placeHolderCharacterPortrait;
            }
            return model.CharacterPortrait;
        }
        
        public void Do_KillCharacter(CharacterInstance character)
        {
            // Removed from tracking first, so the end-of-day cleanup won't destroy it a second
            // time.
            characters.Remove(character);
            character.Do_SelfDestruct();
        }

        public void Do_KillCharacters<T>() where T : CharacterInstance
        { 
            Type type = typeof(T);
            for (int i = 0; i < characters.Count; i++)
            {
                // Only exact runtime types match; a subclass of T is left alone.
                if (characters[i].GetType() != type) continue;
                characters[i].Do_SelfDestruct();
                characters.RemoveAt(i);
                // Removing at i shifts the next item into slot i, so i is stepped back to check
                // that slot again; with matches at 0 and 1, both are removed.
                i--;
            }
        }
        #endregion
        
        #region Callbacks
        public void On_StartOfDay(int day)
        {
            GameDate date = Singleton<TimeManager>.Instance.CurrentDate;
            // Each month and day pair picks one event; any other date spawns nothing.
            if (date.month == 2 && date.day == 27)
            {
                do_PlayEventHalloween();
            }
            else if (date.month == 3 && date.day == 24)
            {
                do_PlayEventChristmas();
            }
        }

        public void On_EndOfDay(int day)
        { 
            do_DestroyCharacters();
        }
        #endregion
        #endregion
        
        #region Private API
        private CharacterModel get_CharacterModelPrefab(string prefabKey)
        {
            foreach (CharacterModel model in modelPrefabs)
            {
                if (model.Get_PrefabKey() == prefabKey)
                {
                    return model;
                }
            }
            // Logs the missing key and returns null; the portrait lookup handles null with the
            // placeholder.
            Debug.LogError(prefabKey);
            return null;
        }
        #endregion

        #region Static
        public static int Get_RandomCharacterVariant(CharacterType characterType)
        { 
            // Integer Random.Range excludes the upper bound, so caregivers get 0 to 3, trainers 4
            // to 7, customers 8 to 18 and NPCs always 0.
            switch (characterType)
            {
                case CharacterType.NPC:
                    return 0;
                case CharacterType.Employee_Caregiver:
                    return UnityEngine.Random.Range(0, 4);
                case CharacterType.Employee_Trainer:
                    return UnityEngine.Random.Range(4, 8);
                case CharacterType.Customer_Pension or CharacterType.Customer_Rider:
                    return UnityEngine.Random.Range(8, 19);
                default:
                    Debug.LogError(characterType);
                    return 0;
            }
        }
        
        public static Gender Get_RandomGender(CharacterType characterType)
        {
            // Odds are weights: the female weight is always 10 and the male weight depends on
            // type.
            int chanceFemale = 10;
            int chanceMale;
            switch (characterType)
            {
                case CharacterType.Customer_Pension:
                    chanceMale = 15;
                    break;
                case CharacterType.Customer_Rider:
                    chanceMale = 20;
                    break;
                case CharacterType.Employee_Caregiver:
                    chanceMale = 15;
                    break;
                case CharacterType.Employee_Trainer:
                    chanceMale = 10;
                    break;
                default:
                    chanceMale = chanceFemale;
                    Debug.LogError(characterType);
                    break;
            }
            // For a rider, Range(0, 30) gives 0 to 29 and values below 10 are female, so one in
            // three is female; an unknown type falls back to 10 against 10.
            int number = UnityEngine.Random.Range(0, chanceFemale + chanceMale);
            if (number < chanceFemale) return Gender.Female;
            return Gender.Male;
        }
        #endregion

        #region Logic
        private void do_DestroyCharacters()
        { 
            foreach (CharacterInstance character in characters)
            {
                // Null entries are skipped, but the whole list is still cleared afterwards.
                if (character == null) continue;
                character.Do_SelfDestruct();
            }
            characters.Clear();
        }
        #endregion

        #region Event
        private void do_PlayEventHalloween()
        { 
            // The visitor spawns at 9:00 game time and starts a dialogue routine with a blue
            // marker once spawned.
            Get_Character<CharacterInstance_Human>(CharacterIdentity.Skeleton, new GameTime(9,0), character =>
            {
                character.Do_DialogueRoutine(new Dialogue(new LocString("Localization_Events", "[HALLOWEEN]")), 
                ExclemationState.Blue, null);
            });
        }
        
        private void do_PlayEventChristmas()
        { 
            Get_Character<CharacterInstance_Human>(CharacterIdentity.Santa, new GameTime(9,0), character =>
            {
                character.Do_DialogueRoutine(new Dialogue(new LocString("Localization_Events", "[CHRISTMAS]")), ExclemationState.Blue, null);
            });
        }
        #endregion
    }
}
