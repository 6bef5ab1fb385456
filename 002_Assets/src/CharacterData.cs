/*
 * Holds a savable record of a character's identity: ID, name, gender, variant number and an
 * optional prefab key override, all stored under the "character" data key. One constructor is for
 * variant-based characters and leaves the override empty. The other is for a fixed prefab and sets
 * the variant to 0. Get_PrefabKey returns the override when it is set, and otherwise derives a key
 * from gender and variant through CharacterIdentity.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class CharacterData : ReadWriteSaveData, IIdentifiable, IAddressable {
        public string CharacterName => characterName.value;
        public Gender CharacterGender => characterGender.EnumValue;
        public int CharacterVariant => characterVariant.value;

        protected SavableID id = new SavableID();
        protected SavableString characterName = new SavableString("name", "");
        protected SavableEnum<Gender> characterGender = new SavableEnum<Gender>("gender");
        protected SavableInt characterVariant = new SavableInt("variant");
        /// <summary>
        /// The prefab override defaults to an empty string, which Get_PrefabKey treats as no
        /// override.
        /// </summary>
        protected SavableString prefabOverride = new SavableString("prefab_override", "");

        /// <summary>
        /// The parameterless constructor keeps every field at its initializer value.
        /// </summary>
        public CharacterData() { }

        public CharacterData(ID id, string characterName, Gender characterGender, int characterVariant) {
            this.id.IdValue = id;
            this.characterName.value = characterName;
            this.characterGender.EnumValue = characterGender;
            this.characterVariant.value = characterVariant;
            this.prefabOverride.value = string.Empty;
        }

        public CharacterData(ID id, string characterName, Gender characterGender, string prefabKey) {
            this.id.IdValue = id;
            this.characterName.value = characterName;
            this.characterGender.EnumValue = characterGender;
            this.characterVariant.value = 0;
            this.prefabOverride.value = prefabKey;
        }

        public override string Get_DataKey() => "character";
        public ID Get_ID() => id.IdValue;

        public string Get_PrefabKey() {
            // Both null and "" mean no override. For example, the prefab-key constructor given "x"
            // returns "x", while the variant constructor always falls through to the derived key.
            if(!string.IsNullOrEmpty(this.prefabOverride.value)) {
                return this.prefabOverride.value;
            }

            return CharacterIdentity.Get_PrefabKey(characterGender.EnumValue, characterVariant.value);
        }
    }
}
