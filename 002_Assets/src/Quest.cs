/*
 * Defines the quest records of the game and builds each one from code. Get_Quest maps a string
 * identifier to a private factory method, and that method constructs a new Quest with its
 * localized title, dialogue tree, objectives, optional start and finish callbacks and the
 * identifier of a follow-up quest. Nothing is cached, so every lookup creates fresh Quest,
 * Dialogue and QuestObjective instances. The tutorial steps link to each other through nextQuest,
 * except the second step, which registers the third with QuestManager when it starts. The
 * callbacks reach the CustomerManager, UnlockManager, QuestManager and LevelManager singletons
 * when they are invoked, not when the quest is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// Plain data holder for one quest. Get_Quest and Hidden both build a new instance on each
    /// call, so a caller that changes a field such as a callback does not affect later lookups of
    /// the same identifier.
    /// </summary>
    public class Quest
    {
        /// <summary>
        /// Identifier of the first tutorial step. The same constant is the case label in Get_Quest
        /// and the identifier passed in quest_Tutorial1, so the two cannot drift apart.
        /// </summary>
        public const string tutorialStartQuestID = "quest_tutorial1";
        /// <summary>
        /// Identifier of the last tutorial step. It serves as Get_Quest's case label, as
        /// quest_Tutorial5's nextQuest and as the identifier of quest_Tutorial6, so renaming it
        /// updates all three together.
        /// </summary>
        public const string tutorialEndQuestID = "quest_tutorial6";

        /// <summary>
        /// Identifier of the care quest, shared the same way between its Get_Quest case label and
        /// the identifier set in quest_SeriveCare.
        /// </summary>
        public const string serviceCareQuestID = "quest_servicecare";

        /// <summary>
        /// Key under which Get_Quest finds this quest. Each factory writes the same string as its
        /// switch label. Any nextQuest value must match one of these keys, or a lookup of it logs
        /// an error and returns null.
        /// </summary>
        public string identifier;

        /// <summary>
        /// Localized title. Hidden sets it to LocString.Null for quests that have no visible name.
        /// </summary>
        public LocString questName;
        /// <summary>
        /// Root of the conversation tree shown for the quest. Hidden leaves it null.
        /// </summary>
        public Dialogue dialogue;

        /// <summary>
        /// Only Hidden sets this to true; both public constructors force it to false.
        /// </summary>
        public bool isHidden;

        ///<summary>Action to run when quest starts.</summary> 
        public System.Action onQuestStarted;

        ///<summary>Action to run when all objectives are completed.</summary> 
        public System.Action onQuestFinished;

        ///<summary>Identifier of the quest that should be triggered when this quest is finished.</summary>
        public string nextQuest;

        /// <summary>
        /// Objectives in the order the caller listed them. The two constructors store a List built
        /// from the params array, while Hidden assigns the array exactly as passed.
        /// </summary>
        public IEnumerable<QuestObjective> objectives;

        /// <summary>
        /// True when the objective collection is not empty, as judged by the Get_IsEmptyCollection
        /// extension.
        /// </summary>
        public bool hasObjectives => !objectives.Get_IsEmptyCollection();

        /// <summary>
        /// Number of objectives. It short-circuits to 0 when hasObjectives is false and otherwise
        /// enumerates the collection with LINQ Count. For quest_Tutorial6, built with no
        /// objectives, the list is empty, so the result is 0 on either branch.
        /// </summary>
        public int objectiveCount => !hasObjectives ? 0 : objectives.Count();

        /// <summary>
        /// Leaves every field at its default value, including a null objectives collection and a
        /// false isHidden. It serves object-initializer construction such as Hidden, which assigns
        /// every field itself.
        /// </summary>
        public Quest()
        {
        }

        /// <summary>
        /// Full constructor for visible quests that need callbacks or a follow-up quest. The params
        /// array may be empty, as in quest_Tutorial6, which gives a quest with zero objectives.
        /// </summary>
        public Quest(string identifier, LocString questName, Dialogue dialogue, Action onQuestStarted, Action onQuestFinished, string nextQuest, params QuestObjective[] objectives)
        {
            this.identifier = identifier;
            this.questName = questName;
            this.dialogue = dialogue;
            this.isHidden = false;
            this.onQuestStarted = onQuestStarted;
            this.onQuestFinished = onQuestFinished;
            this.nextQuest = nextQuest;
            // ToList copies the objectives into a new list, so later changes to the caller's array
            // do not reach the quest.
            this.objectives = objectives.ToList();
        }

        /// <summary>
        /// Short form used by every non-tutorial quest in this class: both callbacks are null and
        /// there is no follow-up quest.
        /// </summary>
        public Quest(string identifier, LocString questName, Dialogue dialogue, params QuestObjective[] objectives)
        {
            this.identifier = identifier;
            this.questName = questName;
            this.dialogue = dialogue;
            this.isHidden = false;
            this.onQuestStarted = null;
            this.onQuestFinished = null;
            // Stores an empty string rather than null for "no follow-up". The tutorial factories
            // pass the same string.Empty when they do not chain through nextQuest.
            this.nextQuest = string.Empty;
            this.objectives = objectives.ToList();
        }

        /// <summary>
        /// Builds an invisible quest with a null title and no dialogue, so only its callbacks,
        /// follow-up identifier and objectives carry meaning. It goes through the parameterless
        /// constructor and an object initializer instead of the public constructors, because those
        /// would force isHidden to false.
        /// </summary>
        public static Quest Hidden(string identifier, Action onQuestStarted, Action onQuestFinished, string nextQuest, params QuestObjective[] objectives)
        {
            return new Quest()
            {
                identifier = identifier,
                questName = LocString.Null,
                dialogue = null,
                isHidden = true,
                onQuestStarted = onQuestStarted,
                onQuestFinished = onQuestFinished,
                nextQuest = nextQuest,
                objectives = objectives
            };
        }

        /// <summary>
        /// Resolves an identifier to a freshly built quest. Null, empty or whitespace-only input
        /// returns null without logging. A non-blank identifier that matches no case is reported
        /// through Unity's Debug.LogError and also returns null. Matching is exact and
        /// case-sensitive, as C# string switches are, so "Quest_Tutorial2" is not found.
        /// </summary>
        public static Quest Get_Quest(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                return null;

            // Adding a quest takes both a case here and a factory below that passes the same
            // identifier string into its constructor. The three labels that use constants keep
            // their factories in step automatically, but the literal labels must be kept equal by
            // hand.
            switch(identifier)
            {
                case tutorialStartQuestID:
                    return quest_Tutorial1();
                case "quest_tutorial2":
                    return quest_Tutorial2();
                case "quest_tutorial3":
                    return quest_Tutorial3();
                case "quest_tutorial4":
                    return quest_Tutorial4();
                case "quest_tutorial5":
                    return quest_Tutorial5();
                case tutorialEndQuestID:
                    return quest_Tutorial6();

                case "quest_buildings_storage":
                    return quest_Buildings_Storage();
                case "quest_buildings_manurestorage":
                    return quest_Buildings_ManureStorage();
                case "quest_buildings_stablesmall":
                    return quest_Buildings_StableSmall();
                case "quest_buildings_stablebig":
                    return quest_Buildings_StableBig();
                case "quest_buildings_paddocksmall":
                    return quest_Buildings_PaddockSmall();
                case "quest_buildings_paddockbig":
                    return quest_Buildings_PaddockBig();
                case "quest_buildings_fields":
                    return quest_Buildings_Fields();
                case "quest_buildings_doghouse":
                    return quest_Buildings_DogHouse();
                case "quest_buildings_lawnmower":
                    return quest_Buildings_Lawnmower();
                case "quest_buildings_windmill":
                    return quest_Buildings_Windmill();
                case "quest_buildings_stage1":
                    return quest_Buildings_Stage1();
                case "quest_buildings_stage2":
                    return quest_Buildings_Stage2();
                case "quest_decoration_tiles":
                    return quest_Decoration_Tiles();
                case "quest_decoration_trees":
                    return quest_Decoration_Trees();
                case "quest_decoration_statues":
                    return quest_Decoration_Statues();
                case "quest_decoration_lights":
                    return quest_Decoration_Lights();

                case "quest_customers_riders":
                    return quest_Customers_Riders();
                case "quest_employees_caregivers":
                    return quest_Employees_Caregivers();
                case "quest_employees_trainers":
                    return quest_Employees_Trainers();
                case "quest_service_manurespeed":
                    return quest_Service_ManureSpeed();
                case "quest_service_deliveryspeed":
                    return quest_Service_DeliverySpeed();
                case "quest_socialmedia":
                    return quest_SocialMedia();
                case "quest_financial_mortgage":
                    return quest_Financial_Mortgage();
                case "quest_horses_buy":
                    return quest_Horses_Buy();
                case "quest_horses_unicorn":
                    return quest_Horses_Unicorn();
                case "quest_buyland_firstring":
                    return quest_BuyLand_FirstRing();
                case "quest_buyland_secondring":
                    return quest_BuyLand_SecondRing();
                case serviceCareQuestID:
                    return quest_SeriveCare();
                // Reached for any non-blank identifier that none of the cases above matches.
                default:
                    Debug.LogError("Could not find quest: " + identifier);
                    return null;
            }
        }

        /// <summary>
        /// Try-style wrapper. It fills quest with the result of the single-argument overload and
        /// returns true only when that result is non-null, so blank and unknown identifiers both
        /// yield false. An unknown identifier still logs its error.
        /// </summary>
        public static bool Get_Quest(string identifier, out Quest quest)
        {
            quest = Get_Quest(identifier);
            return quest != null;
        }

        #region Quests
        /// <summary>
        /// Builds the first tutorial step and its branching dialogue. The root, dialogue_0, offers
        /// option_1, which jumps straight to dialogue_2, and option_2, which leads to dialogue_1.
        /// dialogue_1 offers a way on to dialogue_2 and, once option_2 is appended, a path back to
        /// itself. The targets are created before the options because each DialogueOption takes its
        /// target dialogue in its constructor.
        /// </summary>
        private static Quest quest_Tutorial1()
        {
            Dialogue dialogue_2 = new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_DIALOGUE_1]"));
            Dialogue dialogue_1 = new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_DIALOGUE_2]"), new DialogueOption(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_OPTION_2]"), dialogue_2));
            DialogueOption option_1 = new DialogueOption(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_OPTION_0]"), dialogue_2);
            DialogueOption option_2 = new DialogueOption(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_OPTION_1]"), dialogue_1);
            // option_2 can only be appended after dialogue_1 exists, because option_2 itself
            // points at dialogue_1. After this step dialogue_1 lists two responses, and choosing
            // option_2 there shows dialogue_1 again.
            dialogue_1.playerResponses.Add(option_2);

            // option_1 and option_2 are the same instances that the other dialogues use, so the
            // root and dialogue_1 share option_2.
            Dialogue dialogue_0 = new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_DIALOGUE_0]"), option_1, option_2);

            return new Quest(tutorialStartQuestID, new LocString("Localization_Quests", "[QUEST_TUTORIAL1_TITLE]"), dialogue_0,   
                () => {
                    // Start callback. It builds customer data from the boss identity's name,
                    // gender and prefab key, typed as a Pension customer, and hands it to
                    // CustomerManager to accept, with null and true as the remaining arguments.
                    CharacterIdentity boss = CharacterIdentity.Boss;

                    // Percentage(1000) and 2 are passed through exactly as written.
                    CustomerData data = new CustomerData(boss.CharacterName, boss.CharacterGender, boss.Get_PrefabKey(), CustomerType.Pension, new Percentage(1000), 2);
                    CustomerManager.Instance.Do_AcceptNewCustomer(data, null, true);
                },
                null,
               "quest_tutorial2",
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_GOAL_0]"), QuestObjectiveType.Horses_Total, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL1_GOAL_1]"), QuestObjectiveType.Horses_Total, QuestValueCheck.EqualOrGreater, 2, false)
            );
        }

        /// <summary>
        /// Second tutorial step, which leaves nextQuest empty. Its start callback instead registers
        /// quest_tutorial3 as triggerable with QuestManager and unlocks the manure service, so the
        /// third step arrives through QuestManager rather than through the follow-up field. Its
        /// single objective asks for manure to be emptied at least once.
        /// </summary>
        private static Quest quest_Tutorial2()
        {
            return new Quest("quest_tutorial2", new LocString("Localization_Quests", "[QUEST_TUTORIAL2_TITLE]"), new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL2_DIALOGUE]")),
               () => {
                   QuestManager.Instance.Do_AddTriggerableQuest("quest_tutorial3");
                   UnlockManager.Instance.Do_AddUnlock(UnlockType.Service_Manure);
               },
               null,
               string.Empty,
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL2_GOAL_0]"), QuestObjectiveType.Manure_EmptiedManure, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Third step: it unlocks the delivery service as soon as it starts and chains to
        /// quest_tutorial4 once it is done.
        /// </summary>
        private static Quest quest_Tutorial3()
        {
            // Shared threshold. Both objectives complete at min or more units delivered, and min
            // is also formatted into each goal text. With min = 10, hay and straw each show 10,
            // and a delivered total of 9 fails while 10 passes.
            const int min = 10;

            return new Quest("quest_tutorial3",
               new LocString("Localization_Quests", "[QUEST_TUTORIAL3_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL3_DIALOGUE]", 10.ToString(), 12.ToString())),
               () => {
                   UnlockManager.Instance.Do_AddUnlock(UnlockType.Service_Delivery);
               },
               null,
               "quest_tutorial4",
               //feeed all the horses
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL3_GOAL_0]", min.ToString()), QuestObjectiveType.Resource_HayDelivered, QuestValueCheck.EqualOrGreater, min, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL3_GOAL_1]", min.ToString()), QuestObjectiveType.Resource_StrawDelivered, QuestValueCheck.EqualOrGreater, min, false)
            );
        }

        /// <summary>
        /// Fourth step, with no callbacks. Its two objectives read the count of horses cared for by
        /// the player, at thresholds 1 and 2, and afterwards it chains to quest_tutorial5.
        /// </summary>
        private static Quest quest_Tutorial4()
        {
            return new Quest("quest_tutorial4", new LocString("Localization_Quests", "[QUEST_TUTORIAL4_TITLE]"), new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL4_DIALOGUE]")),
               null,
               null,
               "quest_tutorial5",
               //pet the horses
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL4_GOAL_0]"), QuestObjectiveType.Horses_CaredFor_ByPlayer, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL4_GOAL_1]"), QuestObjectiveType.Horses_CaredFor_ByPlayer, QuestValueCheck.EqualOrGreater, 2, false)
            );
        }

        /// <summary>
        /// Fifth step. Starting it unlocks the Pension customer type, finishing it levels up
        /// through LevelManager, and it then hands over to the tutorial's end quest.
        /// </summary>
        private static Quest quest_Tutorial5()
        {
            // The first objective compares a flag against true with Equal. The second uses Greater
            // with 1, so it is met only when the Customers_Pension value exceeds 1: a value of 1
            // fails and 2 passes.
            return new Quest("quest_tutorial5", new LocString("Localization_Quests", "[QUEST_TUTORIAL5_TITLE]"), new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL5_DIALOGUE]")),
               () =>
               {
                   UnlockManager.Instance.Do_AddUnlock(UnlockType.Customers_Pension);
               },
               () =>
               {
                   LevelManager.Instance.Do_LevelUp();
               },
               tutorialEndQuestID,
               //learn more about the customers and their horses
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL5_GOAL_0]"), QuestObjectiveType.Customers_Enable_Pension, QuestValueCheck.Equal, true, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_TUTORIAL5_GOAL_1]"), QuestObjectiveType.Customers_Pension, QuestValueCheck.Greater, 1, false)
            );
        }

        /// <summary>
        /// Closing tutorial step with dialogue only: no callbacks, no follow-up and no objectives,
        /// so objectiveCount is 0.
        /// </summary>
        private static Quest quest_Tutorial6()
        {
            return new Quest(tutorialEndQuestID, new LocString("Localization_Quests", "[QUEST_TUTORIAL6_TITLE]"), new Dialogue(new LocString("Localization_Quests", "[QUEST_TUTORIAL6_DIALOGUE]")),
               null,
               null,
               string.Empty
            );
        }

        /// <summary>
        /// Every quest from here on uses the short constructor, so none has callbacks or a
        /// follow-up. This one checks the storage building count twice, at 3 and then at 4.
        /// </summary>
        private static Quest quest_Buildings_Storage()
        {
            return new Quest(
               "quest_buildings_storage",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STORAGE_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STORAGE_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STORAGE_GOAL_0]"), QuestObjectiveType.Building_Count_Storage, QuestValueCheck.EqualOrGreater, 3, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STORAGE_GOAL_1]"), QuestObjectiveType.Building_Count_Storage, QuestValueCheck.EqualOrGreater, 4, false)
            );
        }

        /// <summary>
        /// Single objective: at least 2 manure storage buildings.
        /// </summary>
        private static Quest quest_Buildings_ManureStorage()
        {
            return new Quest(
               "quest_buildings_manurestorage",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_MANURESTORAGE_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_MANURESTORAGE_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_MANURESTORAGE_GOAL_0]"), QuestObjectiveType.Building_Count_ManureStorage, QuestValueCheck.EqualOrGreater, 2, false)
            );
        }

        /// <summary>
        /// Single objective: at least 2 small stables.
        /// </summary>
        private static Quest quest_Buildings_StableSmall()
        {
            return new Quest(
               "quest_buildings_stablesmall",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STABLESMALL_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STABLESMALL_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STABLESMALL_GOAL_0]"), QuestObjectiveType.Building_Count_StableSmall, QuestValueCheck.EqualOrGreater, 2, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 big stable.
        /// </summary>
        private static Quest quest_Buildings_StableBig()
        {
            return new Quest(
               "quest_buildings_stablebig",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STABLEBIG_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STABLEBIG_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STABLEBIG_GOAL_0]"), QuestObjectiveType.Building_Count_StableBig, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 2 small paddocks.
        /// </summary>
        private static Quest quest_Buildings_PaddockSmall()
        {
            return new Quest(
               "quest_buildings_paddocksmall",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_PADDOCKSMALL_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_PADDOCKSMALL_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_PADDOCKSMALL_GOAL_0]"), QuestObjectiveType.Building_Count_PaddockSmall, QuestValueCheck.EqualOrGreater, 2, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 big paddock.
        /// </summary>
        private static Quest quest_Buildings_PaddockBig()
        {
            return new Quest(
               "quest_buildings_paddockbig",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_PADDOCKBIG_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_PADDOCKBIG_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_PADDOCKBIG_GOAL_0]"), QuestObjectiveType.Building_Count_PaddockBig, QuestValueCheck.EqualOrGreater, 1, false)

            );
        }

        /// <summary>
        /// Single objective: at least 1 field. The same check also appears in
        /// quest_Customers_Riders.
        /// </summary>
        private static Quest quest_Buildings_Fields()
        {
            return new Quest(
               "quest_buildings_fields",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_FIELDS_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_FIELDS_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_FIELDS_GOAL_0]"), QuestObjectiveType.Building_Count_Field, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 dog house.
        /// </summary>
        private static Quest quest_Buildings_DogHouse()
        {
            return new Quest(
               "quest_buildings_doghouse",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_DOGHOUSE_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_DOGHOUSE_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_DOGHOUSE_GOAL_0]"), QuestObjectiveType.Building_Count_DogHouse, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 lawnmower.
        /// </summary>
        private static Quest quest_Buildings_Lawnmower()
        {
            return new Quest(
               "quest_buildings_lawnmower",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_LAWNMOWER_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_LAWNMOWER_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_LAWNMOWER_GOAL_0]"), QuestObjectiveType.Building_Count_Lawnmower, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 windmill.
        /// </summary>
        private static Quest quest_Buildings_Windmill()
        {
            return new Quest(
              "quest_buildings_windmill",
              new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_WINDMILL_TITLE]"),
              new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_WINDMILL_DIALOGUE]")),
              new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_WINDMILL_GOAL_0]"), QuestObjectiveType.Building_Count_Windmill, QuestValueCheck.EqualOrGreater, 1, false)
           );
        }

        /// <summary>
        /// Single objective: at least 1 stage-one building.
        /// </summary>
        private static Quest quest_Buildings_Stage1()
        {
            return new Quest(
               "quest_buildings_stage1",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE1_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE1_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE1_GOAL_0]"), QuestObjectiveType.Building_Count_Stage1, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Two separate counts, upgraded buildings and stage-two buildings, each have to reach at
        /// least 1.
        /// </summary>
        private static Quest quest_Buildings_Stage2()
        {
            return new Quest(
               "quest_buildings_stage2",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE2_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE2_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE2_GOAL_0]"), QuestObjectiveType.Building_Count_Upgraded, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUILDINGS_STAGE2_GOAL_1]"), QuestObjectiveType.Building_Count_Stage2, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Counts fancy tiles placed, rather than a building count, and needs at least 1.
        /// </summary>
        private static Quest quest_Decoration_Tiles()
        {
            return new Quest(
               "quest_decoration_tiles",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_TILES_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_TILES_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_TILES_GOAL_0]"), QuestObjectiveType.Tiles_Fancy_Placed, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Trees, statues and lights all check the same Building_Count_Decoration value at 1. Their
        /// goal texts differ, but a decoration count of 1 satisfies each of the three.
        /// </summary>
        private static Quest quest_Decoration_Trees()
        {
            return new Quest(
               "quest_decoration_trees",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_TREES_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_TREES_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_TREES_GOAL_0]"), QuestObjectiveType.Building_Count_Decoration, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Same decoration check as the trees and lights quests, at 1.
        /// </summary>
        private static Quest quest_Decoration_Statues()
        {
            return new Quest(
               "quest_decoration_statues",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_STATUES_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_STATUES_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_STATUES_GOAL_0]"), QuestObjectiveType.Building_Count_Decoration, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Same decoration check as the trees and statues quests, at 1.
        /// </summary>
        private static Quest quest_Decoration_Lights()
        {
            return new Quest(
               "quest_decoration_lights",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_LIGHTS_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_LIGHTS_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_DECORATION_LIGHTS_GOAL_0]"), QuestObjectiveType.Building_Count_Decoration, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Four objectives across different systems: a field, a personal horse, a trainer and at
        /// least 5 rider customers. The field and personal-horse checks reuse the objective types
        /// of quest_buildings_fields and quest_horses_buy.
        /// </summary>
        private static Quest quest_Customers_Riders()
        {
            return new Quest(
               "quest_customers_riders",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_CUSTOMERS_RIDERS_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_CUSTOMERS_RIDERS_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_CUSTOMERS_RIDERS_GOAL_0]"), QuestObjectiveType.Building_Count_Field, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_CUSTOMERS_RIDERS_GOAL_1]"), QuestObjectiveType.Horses_Personal, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_CUSTOMERS_RIDERS_GOAL_2]"), QuestObjectiveType.Employees_Trainers, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_CUSTOMERS_RIDERS_GOAL_3]"), QuestObjectiveType.Customers_Riders, QuestValueCheck.EqualOrGreater, 5, false)
            );
        }

        /// <summary>
        /// Needs at least one caregiver and at least one employee vacancy. The vacancy objective
        /// passes true as its last QuestObjective argument, while every other objective in this
        /// class passes false.
        /// </summary>
        private static Quest quest_Employees_Caregivers()
        {
            return new Quest(
                "quest_employees_caregivers",
                new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_CAREGIVERS_TITLE]"),
                new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_CAREGIVERS_DIALOGUE]")),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_CAREGIVERS_GOAL_0]"), QuestObjectiveType.Employees_Caregivers, QuestValueCheck.EqualOrGreater, 1, false),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_CAREGIVERS_GOAL_1]"), QuestObjectiveType.Employees_TotalVacancies, QuestValueCheck.EqualOrGreater, 1, true)
            );
        }

        /// <summary>
        /// Single objective: at least 1 trainer, the same check that quest_Customers_Riders
        /// contains.
        /// </summary>
        private static Quest quest_Employees_Trainers()
        {
            return new Quest(
                "quest_employees_trainers",
                new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_TRAINERS_TITLE]"),
                new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_TRAINERS_DIALOGUE]")),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_EMPLOYEES_TRAINERS_GOAL_0]"), QuestObjectiveType.Employees_Trainers, QuestValueCheck.EqualOrGreater, 1, false)

            );
        }

        /// <summary>
        /// Single objective: at least 1 manure emptying speed visit.
        /// </summary>
        private static Quest quest_Service_ManureSpeed()
        {
            return new Quest(
               "quest_service_manurespeed",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_SERVICE_MANURESPEED_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_SERVICE_MANURESPEED_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_SERVICE_MANURESPEED_GOAL_0]"), QuestObjectiveType.Manure_EmptyingSpeedVisits, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 speed delivery.
        /// </summary>
        private static Quest quest_Service_DeliverySpeed()
        {
            return new Quest(
               "quest_service_deliveryspeed",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_SERVICE_DELIVERYSPEED_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_SERVICE_DELIVERYSPEED_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_SERVICE_DELIVERYSPEED_GOAL_0]"), QuestObjectiveType.Resource_TotalSpeedDeliveries, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 social media post.
        /// </summary>
        private static Quest quest_SocialMedia()
        {
            return new Quest(
                "quest_socialmedia",
                new LocString("Localization_Quests", "[QUEST_UNLOCK_SOCIALMEDIA_TITLE]"),
                new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_SOCIALMEDIA_DIALOGUE]")),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_SOCIALMEDIA_GOAL_0]"), QuestObjectiveType.SocialMedia_Posts, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        private static Quest quest_Financial_Mortgage()
        {
            // mortgageAmount only feeds the dialogue and goal texts through
            // FinanceManager.Do_FormatMoney. The objective's own threshold is the separate literal
            // 1 on Resource_MortgageTotal, so changing this amount changes only what is displayed.
            int mortgageAmount = 100000;
            return new Quest(
                "quest_financial_mortgage",
                new LocString("Localization_Quests", "[QUEST_UNLOCK_FINANCIAL_MORTGAGE_TITLE]"),
                new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_FINANCIAL_MORTGAGE_DIALOGUE]", FinanceManager.Do_FormatMoney(mortgageAmount, true))),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_FINANCIAL_MORTGAGE_GOAL_0]", FinanceManager.Do_FormatMoney(mortgageAmount, true)), QuestObjectiveType.Resource_MortgageTotal, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 personal horse.
        /// </summary>
        private static Quest quest_Horses_Buy()
        {
            return new Quest(
                "quest_horses_buy",
                new LocString("Localization_Quests", "[QUEST_UNLOCK_HORSES_BUY_TITLE]"),
                new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_HORSES_BUY_DIALOGUE]")),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_HORSES_BUY_GOAL_0]"), QuestObjectiveType.Horses_Personal, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Single objective: at least 1 unicorn.
        /// </summary>
        private static Quest quest_Horses_Unicorn()
        {
            return new Quest(
               "quest_horses_unicorn",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_HORSES_UNICORN_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_HORSES_UNICORN_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_HORSES_UNICORN_GOAL_0]"), QuestObjectiveType.Horses_Unicorns, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// First land quest: it needs at least one realtor visit and at least one land purchase.
        /// </summary>
        private static Quest quest_BuyLand_FirstRing()
        {
            return new Quest(
               "quest_buyland_firstring",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_FIRSTRING_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_FIRSTRING_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_FIRSTRING_GOAL_0]"), QuestObjectiveType.Land_RealtorVisits, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_FIRSTRING_GOAL_1]"), QuestObjectiveType.Land_Purchased, QuestValueCheck.EqualOrGreater, 1, false)
            );
        }

        /// <summary>
        /// Second land quest: two thresholds on Land_Purchased, 1 and then 2. That is the same
        /// value the first land quest checks at 1.
        /// </summary>
        private static Quest quest_BuyLand_SecondRing()
        {
            return new Quest(
               "quest_buyland_secondring",
               new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_SECONDRING_TITLE]"),
               new Dialogue(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_SECONDRING_DIALOGUE]")),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_SECONDRING_GOAL_0]"), QuestObjectiveType.Land_Purchased, QuestValueCheck.EqualOrGreater, 1, false),
               new QuestObjective(new LocString("Localization_Quests", "[QUEST_UNLOCK_BUYLAND_SECONDRING_GOAL_1]"), QuestObjectiveType.Land_Purchased, QuestValueCheck.EqualOrGreater, 2, false)
            );
        }

        /// <summary>
        /// Three independent service objectives, one each for dentaled, dewormed and hoofsmithed
        /// horses. Each needs at least 1.
        /// </summary>
        private static Quest quest_SeriveCare()
        {
            return new Quest(
                serviceCareQuestID,
                new LocString("Localization_Quests", "[QUEST_SERVICECARE_TITLE]"),
                new Dialogue(new LocString("Localization_Quests", "[QUEST_SERVICECARE_DIALOGUE]")),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_SERVICECARE_GOAL_0]"), QuestObjectiveType.Service_HorsesDentaled, QuestValueCheck.EqualOrGreater, 1, false),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_SERVICECARE_GOAL_1]"), QuestObjectiveType.Service_HorsesDewormed, QuestValueCheck.EqualOrGreater, 1, false),
                new QuestObjective(new LocString("Localization_Quests", "[QUEST_SERVICECARE_GOAL_2]"), QuestObjectiveType.Service_HorsesHoofsmithed, QuestValueCheck.EqualOrGreater, 1, false)
             );
        }
        #endregion
    }
}
