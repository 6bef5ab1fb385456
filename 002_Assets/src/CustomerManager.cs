/*
 * Keeps the roster of accepted customers and the saved meters (popularity, satisfaction, per-type
 * acceptance flags, social media post count) that decide how many customers arrive and how many
 * leave. At the start of each day after day 0 it decays popularity if social media is unlocked,
 * removes customers who want to leave, then rolls new pending customers, then runs the pension and
 * rider simulations. Pension rent runs at the end of the day. A new customer first meets the
 * player in a scheduled dialogue and joins the roster only through Do_AcceptNewCustomer; a pension
 * customer joins only after every one of their horses has been placed. Effective popularity,
 * satisfaction and appeal are the stored value plus 50 points for each matching buff from
 * UnlockManager.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class CustomerManager : Singleton<CustomerManager>, IStartOfDay, IEndOfDay
    {
        private SavableInt totalSocialMediaPosts = new("socialmedia_posts");
        private SavableBool isAcceptingPension = new("accept_pension", false);
        private SavableBool isAcceptingRiders = new("accept_riders", false);
        private SavablePercentage popularity = new("popularity", 0);
        private SavablePercentage customerSatisfaction = new("customer_satisfaction", 0.6f);

        /// <summary>
        /// Only accepted customers live here; pending customers exist only inside their scheduled
        /// dialogue until Do_AcceptNewCustomer adds them.
        /// </summary>
        private List<CustomerData> customers = new();

        #region Data Management

        public const string dataKey = "customermanager";

        /// <summary>
        /// Reads this manager's own savable fields under dataKey first, then replaces the whole
        /// roster with the entries stored under "customer", so any customers held in memory before
        /// the call are dropped rather than merged.
        /// </summary>
        public void Do_ReadData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);
            customers = ReadWriteUtility.Do_ReadData<CustomerData>("customer", saveFile).ToList();
        }

        /// <summary>
        /// Writes in the same order as Do_ReadData: first the manager's own fields, then the
        /// roster.
        /// </summary>
        public void Do_WriteData(SaveFile saveFile)
        {
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
            ReadWriteUtility.Do_WriteData(customers, saveFile);
        }

        #endregion

        #region Implementations

        public void On_StartOfDay(int day)
        {
            // Day 0 gets no popularity decay, leaving, gains or rider and pension simulations.
            if (day == 0) return;

            // Costs 2 points of popularity each day once social media is unlocked, so popularity
            // sinks unless something adds points through Do_ModifyPopularity.
            if (Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.SocialMedia))
                popularity.PointsValue -= 2;

            // Leavers go first, so they are off the roster before the rider simulation runs. Each
            // leaver costs 15 satisfaction points, which can push satisfaction below the gain
            // threshold checked a line later.
            do_LeavingCustomerCheck();
            do_GainCustomerCheck();
            CustomerManager_Pension.Do_SimPensionVisits();
            CustomerManager_Riders.Do_SimRiders();
        }

        public void On_EndOfDay(int day)
        {
            CustomerManager_Pension.Do_SimPensionRent();
        }

        #endregion

        #region API

        public int Get_TotalSocialMediaPosts()
        {
            return totalSocialMediaPosts.value;
        }

        /// <summary>
        /// Only Pension and Rider have flags; any other type logs an error and counts as not
        /// accepting.
        /// </summary>
        public bool Get_IsAcceptingCustomers(CustomerType customerType)
        {
            if (customerType == CustomerType.Pension) return isAcceptingPension.BoolValue;
            if (customerType == CustomerType.Rider) return isAcceptingRiders.BoolValue;
            Debug.LogError(customerType); return false;
        }

        /// <summary>
        /// Each popularity buff adds 50 points on top of the stored value, so with both buffs the
        /// result is 100 points higher than what Do_ModifyPopularity has built up.
        /// </summary>
        public Percentage Get_Popularity()
        {
            Percentage finalPopularity = popularity.Percentage;

            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_Popularity1)) finalPopularity.PointsValue += 50;
            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_Popularity2)) finalPopularity.PointsValue += 50;

            return finalPopularity;
        }

        public Percentage Get_CustomerSatisfaction()
        {
            Percentage finalSatisfaction = customerSatisfaction.Percentage;

            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_CustomerSatisfaction1)) finalSatisfaction.PointsValue += 50;
            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_CustomerSatisfaction2)) finalSatisfaction.PointsValue += 50;

            return finalSatisfaction;
        }

        /// <summary>
        /// Appeal has no stored value: it is the sum of the building, tile and grass appeal, plus
        /// 50 points for each appeal buff.
        /// </summary>
        public Percentage Get_Appeal()
        {
            Percentage finalAppeal = new Percentage(
            Singleton<BuildingManager>.Instance.Get_Appeal()
            + Singleton<TileManager>.Instance.Get_Appeal()
            + Singleton<GrassManager>.Instance.Get_Appeal());

            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_Appeal1)) finalAppeal.PointsValue += 50;
            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_Appeal2)) finalAppeal.PointsValue += 50;

            return finalAppeal;
        }

        public void Do_AddNewSocialMediaPost()
        {
            totalSocialMediaPosts.value++;
        }

        /// <summary>
        /// Returns whether the type was handled. Any type other than Pension or Rider logs an error
        /// and changes nothing.
        /// </summary>
        public bool Do_SetIsAcceptingCustomers(CustomerType customerType, bool isAcceptingCustomers)
        {
            if (customerType == CustomerType.Pension)
            {
                isAcceptingPension.BoolValue = isAcceptingCustomers;

                return true;
            }

            if (customerType == CustomerType.Rider)
            {
                isAcceptingRiders.BoolValue = isAcceptingCustomers;

                return true;
            }

            Debug.LogError(customerType);

            return false;
        }

        public void Do_ModifyPopularity(int points)
        {
            popularity.PointsValue += points;
        }

        public void Do_ModifyCustomerSatisfaction(int points)
        {
            customerSatisfaction.PointsValue += points;
        }

        public int Get_CustomerCount(CustomerType type)
        {
            int count = 0;
            foreach (CustomerData customer in customers) if (customer.CustomerType == type) count++;

            return count;
        }

        /// <summary>
        /// Collects the matches into a new HashSet, so the caller enumerates a separate collection;
        /// the order of that set is not the roster order.
        /// </summary>
        public IEnumerable<CustomerData> Get_Customers(CustomerType type)
        {
            HashSet<CustomerData> filteredCustomers = new();
            foreach (CustomerData customer in customers) if (customer.CustomerType == type) filteredCustomers.Add(customer);

            return filteredCustomers;
        }

        /// <summary>
        /// Returns an array snapshot, so a caller can enumerate it while customers are added to or
        /// removed from the roster.
        /// </summary>
        public IEnumerable<CustomerData> Get_Customers()
        {
            return customers.ToArray();
        }

        /// <summary>
        /// Target = max × popularity × satisfaction × appeal × day progress, with a floor. Example
        /// for pension on day 56 with popularity 0.5, satisfaction 0.6 and appeal 0.5: 50 × 0.5 ×
        /// 0.6 × 0.5 × 0.5 = 3.75, which rounds to 4. Riders with the same values give 150 × 0.075
        /// = 11.25, which rounds to 11.
        /// </summary>
        public int Get_TargetCustomerCount(CustomerType type)
        {
            int ABSOLUTE_MAX_COUNT = type == CustomerType.Pension ? 50 : 150;
            int STARTING_COUNT = type == CustomerType.Pension ? 2 : 4;

            // Progress climbs linearly from 0 on day 0 to 1 on day 112 and stays at 1 after that.
            float maxProgress = (Mathf.Clamp01(Singleton<TimeManager>.Instance.CurrentDay / 112f));
            int popularityTarget =
                Mathf.RoundToInt(
                ABSOLUTE_MAX_COUNT * Get_Popularity().PercentageValue * Get_CustomerSatisfaction().PercentageValue * Get_Appeal().PercentageValue * maxProgress);

            Debug.Log(popularityTarget);
            // The result is never below the starting count of 2 for pension customers or 4 for
            // other types.
            return Mathf.Max(popularityTarget, STARTING_COUNT);
        }

        /// <summary>
        /// Skips rider customers and returns the first remaining customer linked to the horse;
        /// owner is null when no customer matches.
        /// </summary>
        public bool Get_HorseOwner(ID horseID, out CustomerData owner)
        {
            foreach (CustomerData customer in customers)
            {
                if (customer.CustomerType == CustomerType.Rider) continue;
                if (customer.Get_HasHorseID(horseID))
                {
                    owner = customer;

                    return true;
                }
            }

            owner = null;

            return false;
        }

        /// <summary>
        /// Only schedules the request dialogue; the customer is not on the roster and holds no
        /// horses yet.
        /// </summary>
        public void Do_AddPendingPensionCustomer(int horses)
        {
            CustomerData customer = new CustomerData(CustomerType.Pension, horses);

            do_SpawnPendingCustomer(customer);
        }

        public void Do_AddPendingRiderCustomer()
        {
            CustomerData customer = new CustomerData(CustomerType.Rider, 0);
            do_SpawnPendingCustomer(customer);
        }

        /// <summary>
        /// Declining has no effect on the meters, while ignoring a request costs 20 satisfaction
        /// points.
        /// </summary>
        public void Do_DeclineNewCustomer(CustomerData pendingCustomer)
        {
        }

        public void Do_IgnoreNewCustomer(CustomerData pendingCustomer)
        {
            Do_ModifyCustomerSatisfaction(-20);
        }

        /// <summary>
        /// Riders join at once. Pension customers have their horses placed one at a time through
        /// HorseManager, and each placed horse is linked to its slot index. The customer joins the
        /// roster and onComplete gets true only after HorseCount horses are placed. If any
        /// placement fails, the horses already placed for this customer are destroyed and
        /// onComplete gets false. Any other type logs an error and reports false.
        /// </summary>
        public void Do_AcceptNewCustomer(CustomerData pendingCustomer, System.Action<bool, CustomerData> onComplete, bool forceToAccept = false)
        {
            if (pendingCustomer.CustomerType == CustomerType.Rider)
            {
                customers.Add(pendingCustomer);
                onComplete?.Invoke(true, pendingCustomer);

                return;
            }

            List<Instance_Horse> horses = new();
            // Recursing from the success callback means the next horse is requested only after the
            // previous one has been placed, and index always matches the horse slot being linked.
            void do_AddNextHorse(int index)
            {
                // A pension customer with zero horses reaches this check at once and joins without
                // any placement.
                if (index >= pendingCustomer.HorseCount)
                {
                    customers.Add(pendingCustomer);
                    onComplete?.Invoke(true, pendingCustomer);

                    return;
                }

                Singleton<HorseManager>.Instance.Do_AddPensionHorse(pendingCustomer, (horse) =>
                {
                    pendingCustomer.Do_ConnectHorseID(index, horse.Get_ID());
                    horses.Add(horse);
                    do_AddNextHorse(index + 1);
                },
                () =>
                {
                    // Rolls back the partial placement: for example, if horse 3 of 3 fails, the
                    // two horses already created are destroyed, so no orphaned horses stay behind.
                    foreach (Instance_Horse horse in horses) Singleton<HorseManager>.Instance.Do_DestroyHorseCompletely(horse);

                    Do_DeclineNewCustomer(pendingCustomer);
                    onComplete?.Invoke(false, pendingCustomer);
                }, forceToAccept);
            };

            if (pendingCustomer.CustomerType == CustomerType.Pension)
            {
                do_AddNextHorse(0);

                return;
            }

            Debug.LogError(pendingCustomer.CustomerType);

            onComplete?.Invoke(false, pendingCustomer);
        }

        /// <summary>
        /// Each removal costs 5 satisfaction points. The method always reports true.
        /// </summary>
        public bool Do_RemoveCustomer(CustomerData customer)
        {
            customer.Do_Remove();
            customers.Remove(customer);

            Do_ModifyCustomerSatisfaction(-5);

            return true;
        }

        /// <summary>
        /// Measured on the buffed satisfaction: pension customers need at least 0.3 and riders at
        /// least 0.5. Any other type logs an error and fails.
        /// </summary>
        private bool get_PassesCustomerSatisfactionThreshold(CustomerType type)
        {
            float satisfaction = Get_CustomerSatisfaction().PercentageValue;

            if (type == CustomerType.Pension) return satisfaction >= 0.3f;
            if (type == CustomerType.Rider) return satisfaction >= 0.5f;

            Debug.LogError(type);

            return false;
        }

        private void do_SpawnPendingCustomer(CustomerData pendingCustomer)
        {
            // Random.Range with int arguments excludes the maximum, so the hour is 7 or 8.
            int dialogueHour = 6 + Random.Range(1, 3);
            GameTime dialogueTime = new GameTime(dialogueHour, TimeManager.Get_RandomMinuteStep(true));
            // Both dialogue callbacks capture this flag: choosing an option sets it, and the
            // completion callback reads it. If the yes option is never picked, the customer is
            // declined.
            bool isAccepting = false;
            DialogueOption yesOption = new DialogueOption(new LocString("Localization", "[YES]"), new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RESPONSE_YES]")));
            DialogueOption noOption = new DialogueOption(new LocString("Localization", "[NO]"), new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RESPONSE_NO]")));

            Dialogue dialogue;
            if (pendingCustomer.CustomerType == CustomerType.Rider)
            {
                dialogue = new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RIDER_0]"));
                dialogue.playerResponses.Add(yesOption);
                dialogue.playerResponses.Add(noOption);
            }
            else
            {
                int horseCount = pendingCustomer.HorseCount;
                int availableSpace = Singleton<BuildingManager>.Instance.Get_AvailableHorseCapacity();

                dialogue =
                new Dialogue(horseCount == 1 ? new LocString("Localization_Customers", "[CUSTOMER_REQUEST_PENSION_SINGLE_0]") : new LocString("Localization_Customers", "[CUSTOMER_REQUEST_PENSION_PLURAL_0]", pendingCustomer.HorseCount.ToString()));


                // When the horses do not fit, the only option is the "full" one, which never
                // equals yesOption, so the request always ends in a decline.
                if (horseCount > availableSpace)
                {
                    DialogueOption cantFitOption = new DialogueOption(
                        new LocString("Localization_Customers", "[CUSTOMER_REQUEST_OPTION_FULL]"), new Dialogue(new LocString("Localization_Customers", "[CUSTOMER_REQUEST_RESPONSE_NO]")));
                    dialogue.playerResponses.Add(cantFitOption);
                }
                else
                {
                    dialogue.playerResponses.Add(yesOption);
                    dialogue.playerResponses.Add(noOption);
                }
            }

            Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Human>(pendingCustomer, dialogueTime, (instance) => instance.Do_DialogueRoutine(
            dialogue, ExclemationState.Blue,
            () =>
            {
                // A dialogue acceptance passes no completion callback and does not force
                // placement, so a pension customer whose horses then fail to place is dropped
                // silently.
                if (isAccepting) Do_AcceptNewCustomer(pendingCustomer, null);
                else Do_DeclineNewCustomer(pendingCustomer);
            },
            (option) =>
            {
                isAccepting = option == yesOption;
            },
            null, new GameTime(19, 0), true));
        }

        #endregion

        #region Internal

        /// <summary>
        /// Collects every customer who wants to leave. Each one costs 15 satisfaction points, is
        /// told to leave and is removed from the roster. Then one warning is posted for all of
        /// them. For example, 3 leavers cost 45 points and give one plural message carrying "3".
        /// Returns how many left.
        /// </summary>
        private int do_LeavingCustomerCheck()
        {
            HashSet<CustomerData> customersWhoWant2Leave = new HashSet<CustomerData>();
            foreach (CustomerData customer in customers)
            {
                if (customer.Get_WantsToLeave()) customersWhoWant2Leave.Add(customer); // set, to avoid double leaving
            }

            // No warning is posted on days when nobody leaves.
            if (customersWhoWant2Leave.Count == 0) return 0;

            foreach (CustomerData leavingCustomer in customersWhoWant2Leave)
            {
                Do_ModifyCustomerSatisfaction(-15);
                leavingCustomer.Do_Leave();
                customers.Remove(leavingCustomer);
            }

            LocString warningNotification = customersWhoWant2Leave.Count == 1 ? new LocString("Localization_Customers", "[CUSTOMERS_LEFT_SINGLE]") : new LocString("Localization_Customers", "[CUSTOMERS_LEFT_PLURAL]", customersWhoWant2Leave.Count.ToString());

            Singleton<NotificationManager>.Instance.Do_AddNotification(new Notification(
                Singleton<TimeManager>.Instance.CurrentDay,
                NotificationType.Warning,
                warningNotification));

            return customersWhoWant2Leave.Count;
        }

        /// <summary>
        /// The pension gain is treated as a budget of horses that is split into customers. An entry
        /// of 2 is only possible when at least 2 horses remain, and 3 only when at least 3 remain,
        /// so a pick never overshoots and the loop ends at exactly 0. With a budget of 2 the
        /// entries are {1,1,2,1}: one chance in four of a single customer with two horses,
        /// otherwise two customers with one horse each.
        /// </summary>
        private int do_GainCustomerCheck()
        {
            int gainedPensionCustomers = do_GainCustomerCheck(CustomerType.Pension);
            while (gainedPensionCustomers > 0)
            {
                int amountOfHorses = FrankRandom.Get_RandomEntry(new int[] { 1, 1, (gainedPensionCustomers >= 2) ? 2 : 1, (gainedPensionCustomers >= 3) ? 3 : 1 });
                Do_AddPendingPensionCustomer(amountOfHorses);

                gainedPensionCustomers -= amountOfHorses;
            }

            int gainedRiders = do_GainCustomerCheck(CustomerType.Rider);
            for (int i = 0; i < gainedRiders; i++) Do_AddPendingRiderCustomer();

            return gainedPensionCustomers + gainedRiders;
        }

        /// <summary>
        /// The checks run in this order: the acceptance flag, then the active tutorial quest, which
        /// forces exactly one gain regardless of satisfaction, then the satisfaction threshold,
        /// then a roll.
        /// </summary>
        private int do_GainCustomerCheck(CustomerType type)
        {
            if (!Get_IsAcceptingCustomers(type)) return 0; // If not accepting new customers, don't gain customers

            if (Singleton<QuestManager>.Instance.Get_IsQuestActive("quest_tutorial5")) return 1;

            if (!get_PassesCustomerSatisfactionThreshold(type)) return 0; // Needs enough customer satisfaction to gain customers

            // Random.Range with int arguments excludes the maximum, so the gain is 0, 1 or 2.
            return Random.Range(0, 3);
        }
        #endregion
    }
}
