/*
 * A stable building with a fixed set of single-horse boxes, each a stable horse area. A savable
 * int array maps each box index to the ID of the horse in it. Area callbacks keep it in step when
 * horses are placed or removed, and on data read it is used to spawn the horses back into their
 * boxes. Counts, lookups and unclaimed rent are found by walking the boxes and asking each whether
 * it still has room. It also keeps a savable daily rent per box, starting at 25.
 */
using System;
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_Stable : Instance_Building
    {
        [Header("Stable")]
        [SerializeField] private HorseArea_Stable[] horseAreas;
        [SerializeField] private Vector3Int rentColorRanges;

        /// <summary>
        /// Index i holds the horse ID for horseAreas[i]; an empty box holds the null ID.
        /// </summary>
        private SavableArray_Int stabledHorses = new SavableArray_Int("stabled_horses");
        private SavableInt boxDailyRent = new SavableInt("box_daily_rent", 25);

        public int BoxDailyRent
        {
            get { return boxDailyRent.value; }
        }

        public Vector3Int RentColorRanges
        {
            get { return rentColorRanges; }
        }

        #region Public interface

        public override bool Do_ReadData(SaveFileData saveData)
        {
            // Init with default values
            stabledHorses.value = new int[horseAreas.Length];

            // The array is sized to the box count before the base read so every box index exists;
            // the base result is ignored and true is always returned.
            base.Do_ReadData(saveData);

            do_InstantiateHorses();

            return true;
        }

        public override bool Do_WriteData(out SaveFileData saveData)
        {
            return base.Do_WriteData(out saveData);
        }

        public override bool Get_CanDestroy()
        {
            // Only an empty stable can be destroyed.
            return Get_HorseCount() == 0;
        }

        public int Get_MaxHorseCount()
        {
            return horseAreas.Length;
        }

        public int Get_HorseCount()
        {
            int horseCount = 0;
            for (int i = 0; i < horseAreas.Length; i++)
            {
                // A box without room counts as one horse, so the count can never exceed the number
                // of boxes.
                if (!horseAreas[i].Get_HasRoom())
                {
                    horseCount++;
                }
            }

            return horseCount;
        }

        public bool Get_Horse(ID id, out Instance_Horse horse)
        {
            // A null ID returns early so it is never compared against box horses.
            if (id.Get_IsNull())
            {
                horse = null;
                return false;
            }

            for (int i = 0; i < horseAreas.Length; i++)
            {
                if (!horseAreas[i].Get_HasRoom())
                {
                    if (horseAreas[i].Get_Horse().Get_ID().Equals(id))
                    {
                        horse = horseAreas[i].Get_Horse();
                        return true;
                    }
                }
            }

            horse = null;
            return false;
        }

        public int Get_UnclaimedMoney()
        {
            int moneyCount = 0;
            foreach (var horseArea in horseAreas)
            {
                if (horseArea.Get_HasRoom())
                {
                    continue;
                }

                HorseData_Stabled horseData = horseArea.Get_Horse().Get_HorseData();
                // Empty boxes are skipped; e.g. two occupied boxes with 40 and 15 unclaimed rent
                // give 55.
                moneyCount += horseData.UnclaimedRent;
            }

            return moneyCount;
        }

        public override bool Get_HasContextWindow()
        {
            return true;
        }
        
        public void Do_BringHorsesIn()
        {
            // Take out every horse in this stable
            for (var i = 0; i < horseAreas.Length; i++)
            {
                if (horseAreas[i].Get_HasRoom())
                {
                    continue;
                }

                // Calls bring-inside on the horse of every occupied box.
                horseAreas[i].Get_Horse().Do_BringInside();
            }
        }

        public void Do_SetDailyRent(int dailyRent)
        {
            boxDailyRent.value = dailyRent;
        }

        public override void Do_SelfDestruct()
        {
            // Destroy horses
            stabledHorses.Do_IterateIDs((id) =>
            {
                HorseManager.Instance.Do_DestroyHorseInstance(id);
            });

            // The horses are removed first, while the ID array still lists them.
            base.Do_SelfDestruct();
        }

        public void On_HorseWasPlaced(ID horseID, HorseArea_Stable area)
        {
            // Finds the box by reference; an area not in this stable logs an error and gives -1.
            var index = get_StableAreaIndex(area);
            stabledHorses.Do_SetIDValue(index, horseID);
        }

        public void On_HorseWasRemoved(ID horseID)
        {
            // Only a horse found in one of the boxes clears a slot; an unknown ID leaves the array
            // unchanged.
            if (get_StableAreaIndex(horseID, out int areaIndex))
            {
                stabledHorses.Do_SetIDValue(areaIndex, ID.Null);
            }
        }

        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);

            foreach (var area in horseAreas)
            {
                area.On_StartOfDay(day);
            }
        }
        #endregion

        public override void Do_ShowContextWindow()
        {
            WindowManager.Instance.Do_AddWindow<Window_Stable>(false).Do_SetWindow(this);
        }

        private int get_StableAreaIndex(HorseArea_Stable area)
        {
            for (int i = 0; i < horseAreas.Length; i++)
            {
                if (horseAreas[i] == area)
                {
                    return i;
                }
            }

            Debug.LogError(area);
            return -1;
        }

        private bool get_StableAreaIndex(ID horseID, out int areaIndex)
        {
            for (int i = 0; i < horseAreas.Length; i++)
            {
                if (horseAreas[i].Get_HorseID().Equals(horseID))
                {
                    areaIndex = i;
                    return true;
                }
            }

            areaIndex = -1;
            return false;
        }
        
        private void do_InstantiateHorses()
        {
            // Each box gets a start-of-day call with today's number whether it is empty, filled or
            // failed to spawn, so every box starts in the current day's state.
            int currentDay = TimeManager.Instance.CurrentDay;
            for (int i = 0; i < horseAreas.Length; i++)
            {
                ID horseID = stabledHorses.Get_IDValue(i);
                if (horseID.Get_IsNull())
                {
                    horseAreas[i].On_StartOfDay(currentDay);
                    continue;
                }

                // When the manager cannot spawn the saved horse into this box, the slot is cleared
                // so the stale ID is not kept.
                if (!HorseManager.Instance.Do_InstantiateHorse(horseID, horseAreas[i], out Instance_Horse horse))
                {
                    // Failed, remove the horse
                    stabledHorses.Do_SetIDValue(i, ID.Null);
                }

                horseAreas[i].On_StartOfDay(currentDay);
            }
        }
    }
}
