/*
 * A stable stall that holds at most one horse. Placing a horse snaps it to the anchor with a small
 * random offset and turn, shows the taken objects and name label, and informs the owning stable. A
 * money bag shows the horse's unclaimed rent, refreshed at the start of each day; pressing it
 * claims the rent and empties the bag.
 */
using UnityEngine;
using TMPro;

namespace SELTAVEL {
    public class HorseArea_Stable : HorseArea, IStartOfDay {

        [Header("Stable Area")]
        [SerializeField] private Instance_Stable stable;
        [SerializeField] private float randomPositionOffset;
        [SerializeField] private float randomAngleOffset;
        [SerializeField] private GameObject[] isTakenObjects;
        [SerializeField] private TextMeshPro nameLabel;
        [SerializeField] private MoneyBag moneyBag;

        public Instance_Stable Stable => this.stable;

        Instance_Horse horse;

        #region UNITY
        private void Awake() {
            this.moneyBag.Do_Subscribe(this.stable, this.On_MoneyBagPressed);
        }
        #endregion

        #region EXPOSED
        public override bool Get_HasRoom() {
            return this.horse == null;
        }

        public override bool Get_CanPlace(Instance_Horse horse, Vector3 worldPosition) {
            // Placing the horse that is already in the stall passes, so Do_PlaceHorse can re-snap
            // an existing horse.
            if (this.horse == horse) {
                return true;
            }

            return this.Get_HasRoom();
        }

        public Instance_Horse Get_Horse() {
            return this.horse;
        }

        public ID Get_HorseID() {
            // An empty stall reports ID.Null.
            if (this.horse == null) {
                return ID.Null;
            }
            return this.horse.Get_ID();
        }

        public override bool Do_PlaceHorse(Instance_Horse horse, Vector3 worldPosition) {
            if (horse == null) {
                return false;
            }

            if (!this.Get_CanPlace(horse, worldPosition)) {
                return false;
            }

            this.horse = horse;
            this.Do_SnapHorse();

            this.do_SetIsTaken();

            // inform the stable
            this.stable.On_HorseWasPlaced(horse.Get_ID(), this);

            return true;
        }

        /// <summary>
        /// Needed to fix the position of existing horses.
        /// </summary>
        public void Do_SnapHorse() {
            // move horse to this position
            this.horse.transform.SetParent(this.horseAnchor, true);

            // The offset is drawn from 0 to randomPositionOffset on x and z, so the horse only
            // ever shifts toward positive local x and z.
            Vector3 randomPosition = new Vector3(
                Random.Range(0f, this.randomPositionOffset),
                0,
                Random.Range(0f, this.randomPositionOffset)
                );

            Vector3 randomRotation = new Vector3();
            // A yaw within randomAngleOffset of 0 is kept; otherwise it is pushed to the nearer
            // edge of that window or rerolled. With an offset of 15: 10 stays 10, 40 becomes 15,
            // 300 becomes 345, and 180 becomes a random value from -15 to 15.
            if (this.horse.transform.localEulerAngles.y < 360 - this.randomAngleOffset && this.horse.transform.localEulerAngles.y > this.randomAngleOffset) {
                // close enough, random turn
                if (this.horse.transform.localEulerAngles.y < 90) {
                    randomRotation.y = this.randomAngleOffset;
                }
                else if (this.horse.transform.localEulerAngles.y > 270) {
                    randomRotation.y = 360 - this.randomAngleOffset;
                }
                else {
                    randomRotation.y = Random.Range(-randomAngleOffset, randomAngleOffset);
                }
            }
            else {
                randomRotation.y = this.horse.transform.localEulerAngles.y;
            }


            // SetParent above keeps the world pose, but these lines then overwrite local scale,
            // position and rotation.
            this.horse.transform.localScale = Vector3.one;
            this.horse.transform.localPosition = randomPosition;
            this.horse.transform.localEulerAngles = randomRotation;

            // set behavior to idle
            this.horse.Animator.Do_SetIdle();
        }

        public override bool Do_RemoveHorse(Instance_Horse horse) {
            // The bag is cleared before the checks, so it is emptied even when the call returns
            // false for a null or different horse.
            this.moneyBag.Do_SetMoneyBag(0);

            if (horse == null) {
                return false;
            }
            if (this.horse != horse) {
                return false;
            }
            this.horse = null;

            this.do_SetIsTaken();

            return true;
        }

        public void On_StartOfDay(int day) {
            if (this.horse == null) {
                this.moneyBag.Do_SetMoneyBag(0);
                return;
            }

            HorseData_Stabled data = this.horse.Get_HorseData();
            // An empty stall shows zero; an occupied one shows the rent its horse has not yet
            // claimed.
            this.moneyBag.Do_SetMoneyBag(data.UnclaimedRent);
        }

        /// <summary>
        /// Expects a horse in the stall, since it reads this.horse without a check.
        /// </summary>
        public void On_MoneyBagPressed() {
            // pay out rent
            this.horse.Get_HorseData().Do_ClaimRent();

            // clear the money bag
            this.moneyBag.Do_SetMoneyBag(0);
        }
        #endregion

        #region UTILITY
        private void do_SetIsTaken() {
            bool isTaken = this.horse != null;
            for (int i = 0; i < this.isTakenObjects.Length; i++) {
                this.isTakenObjects[i].SetActive(isTaken);
            }

            // The label is written only while the stall is taken, so it keeps the last name after
            // the horse leaves.
            if (!isTaken) {
                return;
            }

            HorseData_Stabled data = this.horse.Get_HorseData();
            this.nameLabel.text = data.Name;
        }
        #endregion
    }
}
