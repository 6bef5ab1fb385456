/*
 * Save data for a horse on offer, stored under the "horse_available" key. It adds when the horse
 * became available, for how long, and its price to the base horse fields.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class HorseData_Available : HorseData {
        #region DATA
        public const string dataKey_Available = "horse_available";

        public override string Get_DataKey() => dataKey_Available;

        private SavableInt availableSince = new SavableInt("available_since");
        private SavableInt availableFor = new SavableInt("available_for");
        private SavableInt price = new SavableInt("price");

        public int AvailableSince => this.availableSince.value;
        public int AvailableFor => this.availableFor.value;
        public int Price => this.price.value;
        #endregion

        #region CONSTRUCTORS
        public HorseData_Available() {

        }

        public HorseData_Available(HorseType type, Vector2Int variantRange,
            int baseProductivity, int availableSince, int availableFor, int price)
            : base(type, variantRange) {
            // The base constructor rolls the ID, variant, gender and name; this constructor adds
            // productivity and the offer values.
            this.baseProductivity.value = baseProductivity;
            this.availableSince.value = availableSince;
            this.availableFor.value = availableFor;
            this.price.value = price;
        }
        #endregion
    }
}
