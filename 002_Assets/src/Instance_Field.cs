/*
 * A riding field that runs scheduled rides, collects ride income in a money bag and spins a
 * decoration. Do_AddRideBlock books a timed action that, at the block's time, places the trainer
 * and pairs riders with horses. A second timed action 12 game time units later adds the income,
 * sends horses back inside and removes the characters. Unclaimed money is saved and shown in the
 * money bag until it is claimed into the finance manager. Ride blocks last only until the end of
 * the day.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace SELTAVEL
{
    public class Instance_Field : Instance_Building
    {
        public int HorseCapacity => horseCapacity;
        public int RideCosts => rideCosts.value;
        public Vector3Int CostsColorRanges => costsColorRanges;

        /// <summary>
        /// Negative Y spin in degrees per second before the time multiplier is applied.
        /// </summary>
        private static readonly Vector3 rotateSpeed = new Vector3(0, -15, 0);

        [Header("Field")]
        [SerializeField] private Fence fence;
        [SerializeField] private int horseCapacity;
        [SerializeField] private Vector3Int costsColorRanges;
        [SerializeField] private Instance_Horse horsePrefab;
        [SerializeField] private Transform rotateTransform;
        [SerializeField] private Transform[] horseAnchors;
        [SerializeField] private Transform trainerAnchor;
        [SerializeField] private MoneyBag moneyBag;
        
        /// <summary>
        /// Static, so every field writes to this one per-frame rotation value.
        /// </summary>
        private static Vector3 rotation;
        
        private SavableInt rideCosts = new("ride_costs", 45);
        private SavableInt unclaimedMoney = new("unclaimed_money");
        
        
        /// <summary>
        /// Not saved; cleared in On_EndOfDay.
        /// </summary>
        private List<RideBlock> rideBlocks = new ();
        
        protected virtual void Awake()
        {
            moneyBag.Do_Subscribe(null, on_ClaimMoney);
        }

        /// <summary>
        /// Runs the base read first so unclaimedMoney holds the loaded value before the money bag
        /// is refreshed.
        /// </summary>
        public override bool Do_ReadData(SaveFileData saveData)
        {
            bool isSuccess = base.Do_ReadData(saveData);
            moneyBag.Do_SetMoneyBag(unclaimedMoney.value);
            return isSuccess;
        }

        public override bool Get_Color(out Color color)
        {
            color = fence.Get_MaterialColor();
            return true;
        }

        public override bool Get_DefaultColor(out Color color)
        {
            color = fence.Get_DefaultColor();
            return true;
        }

        public override bool Get_CanBeColored() => fence.Get_CanBeColored();
        public int Get_MaxHorseCount() => horseCapacity;
        public int Get_UnclaimedMoney() => unclaimedMoney.value;
        /// <summary>
        /// Returns an array copy, so callers cannot change the field's list.
        /// </summary>
        public IEnumerable<RideBlock> Get_RideBlocks() => rideBlocks.ToArray();
        public override bool Get_HasContextWindow() => true;

        /// <summary>
        /// The base stores the color for saving, then the fence is tinted with it.
        /// </summary>
        public override void Do_SetColor(Color color)
        {
            base.Do_SetColor(color);
            fence.Do_SetMaterialColor(color);
        }
        
        public void Do_SetCosts(int costs)
        {
            rideCosts.value = costs;
        }

        public void Do_AddUnclaimedMoney(int amount)
        {
            unclaimedMoney.value += amount;
            moneyBag.Do_SetMoneyBag(unclaimedMoney.value);
        }

        /// <summary>
        /// Each block gets its own horses and characters lists, captured by both timed actions, so
        /// the later cleanup handles only what this block spawned.
        /// </summary>
        public void Do_AddRideBlock(RideBlock rideBlock)
        {
            rideBlocks.Add(rideBlock);
            
            List<Instance_Horse> horses = new();
            List<CharacterInstance_Human> characters = new();
            int riderCount = 0;
            
            Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(
                rideBlock.time,
                () =>
                {
                    CharacterInstance_Employee_Trainer trainerInstance =
                        Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Employee_Trainer>(
                            rideBlock.trainer);
                    characters.Add(trainerInstance);
                    trainerInstance.Do_SetEmployeeData(rideBlock.trainer);
                    trainerInstance.CharacterModel.Do_SetInteractable(true);
                    trainerInstance.CharacterModel.Do_SetVisible(true);
                    trainerInstance.CharacterModel.transform.parent = trainerAnchor;
                    trainerInstance.CharacterModel.transform.localPosition = Vector3.zero;
                    trainerInstance.CharacterModel.transform.localEulerAngles = Vector3.zero;

                    // Rider i rides horse i, so extra riders or horses in the block are ignored;
                    // horseAnchors needs at least this many entries.
                    riderCount = Mathf.Min(rideBlock.riders.Length, rideBlock.horses.Length);
                    for (int i = 0; i < riderCount; i++)
                    {
                        Singleton<HorseManager>.Instance.Get_Instance(rideBlock.horses[i].Get_ID(), out Instance_Horse horse);
                        // A horse that cannot be found is logged and its rider is skipped too, so
                        // income counts only horses that were actually placed.
                        if (horse == null)
                        {
                            Debug.LogError(rideBlock.horses[i].Get_ID().Get_IntValue());
                            continue;
                        }
                        
                        horses.Add(horse);
                        horse.Do_MarkAsOutside();
                        horse.Do_SetInteractable(false);
                        horse.Do_BringToField(horseAnchors[i]);
                        horse.Do_StartRiding();
                        CharacterInstance_Customer_Rider riderInstance = 
                            Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Customer_Rider>(rideBlock.riders[i]);
                        characters.Add(riderInstance);
                        riderInstance.Do_SetCustomerData(rideBlock.riders[i]);
                        riderInstance.CharacterModel.Do_SetInteractable(true);
                        riderInstance.CharacterModel.Do_SetVisible(true);
                        riderInstance.Do_StartRiding(horse.Get_RiderAnchor());
                    }
                    
                    Singleton<TimeManager>.Instance.timedActionKeeper.Get_TimedAction(GameTime.FromNow(12), () =>
                    {
                        // Income is paid per placed horse: 3 horses at a ride cost of 45 add 135.
                        Do_AddUnclaimedMoney(horses.Count * rideBlock.rideCosts);
                        foreach (Instance_Horse horse in horses)
                        {
                            horse.Do_MarkAsOutside();
                            horse.Do_SetInteractable(true);
                            horse.Do_StopRiding();
                            horse.Do_BringInside();
                        }

                        foreach (CharacterInstance_Human human in characters)
                        {
                            Singleton<CharacterManager>.Instance.Do_KillCharacter(human);
                        }
                    });
                });
        }

        public override void Do_ShowContextWindow()
        {
            Singleton<WindowManager>.Instance.Do_AddWindow<Window_Field>(false).Do_SetWindow(this);
        }

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);
            rideBlocks.Clear();
        }

        /// <summary>
        /// The fence is set up before the base applies the saved color through Do_SetColor, which
        /// tints the fence.
        /// </summary>
        protected override void on_ReadFinished()
        {
            fence.Do_SetFence();
            base.on_ReadFinished();
            StartCoroutine(routine_Rotate());
        }

        /// <summary>
        /// Moves the whole unclaimed amount into the finance manager as rider income, then empties
        /// the bag.
        /// </summary>
        private void on_ClaimMoney()
        {
            Singleton<FinanceManager>.Instance.Do_AddMoney(unclaimedMoney.value, FinancialHistoryType.Inc_Rec_Riders);
            unclaimedMoney.value = 0;
            moneyBag.Do_SetMoneyBag(unclaimedMoney.value);
        }
        
        /// <summary>
        /// Editor button that shows the ride price in the money bag without changing
        /// unclaimedMoney.
        /// </summary>
        [Button("Money test")]
        private void test_Money()
        {
            moneyBag.Do_SetMoneyBag(RideCosts);
        }

        private IEnumerator routine_Rotate()
        {
            while (true)
            {
                yield return null;
                if (Singleton<TimeManager>.Instance.IsTimePaused)
                {
                    continue;
                }
                rotation = rotateSpeed * Time.deltaTime * Singleton<TimeManager>.Instance.TimeMultiplier;
                
                // Skips the Rotate call when the frame's step is effectively zero.
                if (Mathf.Approximately(rotation.y, 0))
                {
                    continue;
                }
                
                rotateTransform.Rotate(rotation);
            }
        }
    }
}
