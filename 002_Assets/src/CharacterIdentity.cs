/*
 * Holds a character's name, gender and variant number as savable values and turns them into a
 * prefab key. An explicit prefab key given at construction takes precedence; otherwise the key is
 * built from gender and variant. A set of static members returns preset identities: thirteen with
 * an explicit key and two with a variant number. An identity can also be filled from save data.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public class CharacterIdentity : IAddressable
    {
        public string CharacterName => characterName.value;

        public Gender CharacterGender => characterGender.EnumValue;

        public int CharacterVariant => characterVariant.value;

        /// <summary>
        /// The name, gender and variant are savable values under the keys "name", "gender" and
        /// "variant".
        /// </summary>
        private SavableString characterName = new SavableString("name", "");
        private SavableEnum<Gender> characterGender = new SavableEnum<Gender>("gender");
        private SavableInt characterVariant = new SavableInt("variant");
        /// <summary>
        /// Unlike the three values above, this is a plain string and not a savable value; empty
        /// means the key is derived from gender and variant.
        /// </summary>
        private string characterPrefabKey = string.Empty;

        /// <summary>
        /// The variant keeps the value from its field initializer, so Get_PrefabKey falls back to
        /// gender plus that value.
        /// </summary>
        public CharacterIdentity(string characterName, Gender characterGender)
        {
            this.characterName.value = characterName;
            this.characterGender.EnumValue = characterGender;
        }

        public CharacterIdentity(string characterName, Gender characterGender, int characterVariant)
        {
            this.characterName.value = characterName;
            this.characterGender.EnumValue = characterGender;
            this.characterVariant.value = characterVariant;
        }

        public CharacterIdentity(string characterName, Gender characterGender, string characterPrefabKey)
        {
            this.characterName.value = characterName;
            this.characterGender.EnumValue = characterGender;
            this.characterPrefabKey = characterPrefabKey;
        }

        /// <summary>
        /// The name keeps the value from its field initializer; only gender and variant are set.
        /// </summary>
        public CharacterIdentity(Gender characterGender, int characterVariant)
        {
            this.characterGender.EnumValue = characterGender;
            this.characterVariant.value = characterVariant;
        }

        public CharacterIdentity(SaveFileData saveData)
        {
            ReadWriteUtility.Do_ReadData(this, saveData);
        }

        /// <summary>
        /// An explicit key wins; for example, Deliveryman has none, so it gets Get_PrefabKey(Male,
        /// 18), which gives "male_18".
        /// </summary>
        public string Get_PrefabKey()
        {
            if (!string.IsNullOrEmpty(characterPrefabKey))
                return characterPrefabKey;

            return Get_PrefabKey(CharacterGender, CharacterVariant);
        }

        /// <summary>
        /// Lowercases the enum member name and joins it to the variant with an underscore, so
        /// Female with 3 gives "female_3".
        /// </summary>
        public static string Get_PrefabKey(Gender characterGender, int characterVariant) => $"{characterGender.ToString().ToLower()}_{characterVariant}";

        #region Fixed characters
        /// <summary>
        /// Each of these properties builds a new instance on every access, so changing one result
        /// does not affect later calls.
        /// </summary>
        public static CharacterIdentity Boss => new CharacterIdentity("Claire", Gender.Female, "boss");
        public static CharacterIdentity Doctor => new CharacterIdentity("Dierenarts Vivianne", Gender.Female, "doctor");
        public static CharacterIdentity Hoofsmith => new CharacterIdentity("Hoefsmid Matthijs", Gender.Male, "hoofsmith");
        public static CharacterIdentity Accountant => new CharacterIdentity("Boekhouder Wout", Gender.Male, "accountant");
        public static CharacterIdentity Salesman => new CharacterIdentity("Verkoper Tijjani", Gender.Male, "salesman");
        public static CharacterIdentity Postman => new CharacterIdentity("Postbode Daphne", Gender.Female, "postman");
        public static CharacterIdentity Deliveryman => new CharacterIdentity("Sjors", Gender.Male, 18);
        public static CharacterIdentity Manureman => new CharacterIdentity("Femia", Gender.Female, 18);
        public static CharacterIdentity Grandma => new CharacterIdentity("Oma", Gender.Female, "grandma");
        public static CharacterIdentity Dog => new CharacterIdentity("Max", Gender.Male, "dog");
        public static CharacterIdentity Lawnmower => new CharacterIdentity("Grasmaaier", Gender.Male, "lawnmower");
        public static CharacterIdentity LawnmowerPro => new CharacterIdentity("Grasmaaier", Gender.Female, "lawnmowerpro");
        public static CharacterIdentity Reporter => new CharacterIdentity("Inspecteur", Gender.Female, "reporter");
        public static CharacterIdentity Santa => new CharacterIdentity("Kerstman", Gender.Male, "santa");
        /// <summary>
        /// Unlike the properties above, this is a static field created once, so every caller shares
        /// the same instance and changes to it persist.
        /// </summary>
        public static CharacterIdentity Skeleton = new CharacterIdentity("Skelet", Gender.Male, "skeleton");
        #endregion
    }
}
