/*
 * Base save data for a horse. Each field is a savable value with its own key and is exposed
 * through a read-only property. A parameterless constructor serves loading, one constructor rolls
 * a new horse, and another sets every value directly.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public abstract class HorseData : ReadWriteSaveData, IAddressable, IIdentifiable {
        #region DATA
        protected SavableID id = new SavableID();
        protected SavableInt variant = new SavableInt("variant");
        protected SavableEnum<Gender> gender = new SavableEnum<Gender>("gender");
        protected SavableString name = new SavableString("name", "");
        protected SavableEnum<HorseType> type = new SavableEnum<HorseType>("type");
        protected SavableInt baseProductivity = new SavableInt("productivity");

        public int Variant => this.variant.value;
        public Gender Gender => this.gender.EnumValue;
        public string Name => this.name.value;
        public HorseType Type => this.type.EnumValue;
        public int BaseProductivity => this.baseProductivity.value;
        #endregion

        #region C0NSTRUCTORS
        public HorseData() {

        }
        
        /// <summary>
        /// Rolls a new horse with a fresh ID and a variant from x up to but not including y, so
        /// Vector2Int(0, 4) gives 0 to 3. The name is chosen for the gender, and baseProductivity
        /// is not set here.
        /// </summary>
        public HorseData(HorseType type, Vector2Int variantRange) {

            this.id.IdValue = IDGenerator.Instance.Get_NewID();
            this.variant.value = UnityEngine.Random.Range(variantRange.x, variantRange.y);
            // The gender list holds only Female, so this always yields Female.
            this.gender.EnumValue = FrankRandom.Get_RandomEntry(new Gender[] { SELTAVEL.Gender.Female });
            this.name.value = STATIC_DATA.Get_HorseName(this.gender.EnumValue);
            this.type.EnumValue = type;
        }

        /// <summary>
        /// Constructor for horse data with all values given.
        /// </summary>
        public HorseData(ID id, int variant, Gender gender, string name, HorseType type,
            int baseProductivity) {

            this.id.IdValue = id;
            this.variant.value = variant;
            this.gender.EnumValue = gender;
            this.name.value = name;
            this.type.EnumValue = type;
            this.baseProductivity.value = baseProductivity;
        }
        #endregion

        #region EXPOSED
        public ID Get_ID() {
            return this.id.IdValue;
        }
        /// <summary>
        /// Variant 2 gives "horse_2".
        /// </summary>
        public string Get_PrefabKey() {
            return $"horse_{variant.value}";
        }
        public void Do_ChangeName(string newName) {
            name.value = newName;
        }
        #endregion
    }
}
