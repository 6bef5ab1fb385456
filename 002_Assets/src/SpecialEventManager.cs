/*
 * Runs scripted character events on particular days: at the start of day 5 it spawns a dog and a
 * doctor, and on day 8 a salesman who offers a lawnmower. Each event builds a two-choice dialogue,
 * spawns characters through CharacterManager callbacks, and records the player's pick in a
 * captured local when an option is chosen. The dialogue's end callback reads that pick and either
 * asks Window_Shed to build something or cleans up. Each branch ends by clearing the visitor's
 * ExclemationState and despawning or removing the characters.
 */
using MiriNor;

namespace SELTAVEL
{
    public class SpecialEventManager : Singleton<SpecialEventManager>, IStartOfDay, IEndOfDay
    {
        public void On_StartOfDay(int day)
        {
            // Only days 5 and 8 trigger anything; any other day matches no case and does nothing.
            switch (day)
            {
                case 5:  do_PlayDogEvent();         break;
                case 8:  do_PlayLawnmowerEvent();   break;
            }
        }

        public void On_EndOfDay(int day)
        {
            
        }
        private void do_PlayDogEvent()
        {
            // These locals are captured by the nested callbacks below, which fire later, so they
            // hold the event's state across the dialogue.
            CharacterInstance_Dog dog = null;
            CharacterInstance_Human doctor = null;
            Dialogue dialogue = null;
            bool willTakeDog = false;
            DialogueOption yesOption = null;

            // [ CREATE DIALOGUE ]
            dialogue = Get_DogDialogue(out yesOption);
            
            // [ SPAWN DOG ]
            Singleton<CharacterManager>.Instance.Get_Character(CharacterIdentity.Dog, (CharacterInstance_Dog dogInstance) =>
            {
                // The doctor's end callback later despawns this same dog, so this spawn callback
                // must have run before that dialogue finishes.
                dog = dogInstance;
                dog.Do_Spawn(true, null);
            });
            
            // [ SPAWN DOCTOR ]
            Singleton<CharacterManager>.Instance.Get_Character(CharacterIdentity.Doctor, (CharacterInstance_Human doctorInstance) =>
            {
                doctor = doctorInstance;
                doctor.Do_DialogueRoutine(dialogue,ExclemationState.Blue,
                    () =>
                    {
                        // willTakeDog stays false unless the option callback saw the yes option,
                        // so any other answer takes this path.
                        if (!willTakeDog)
                        {
                            doctor.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                            doctor.Do_Despawn();
                            dog.Do_Despawn();
                            return;
                        }

                        // The first callback receives the built building and treats it as a
                        // doghouse; the second plays a closing line and then despawns both
                        // characters.
                        Window_Shed.Do_Build(BuildingDatabase.Get_Entry("doghouse"), building =>
                        {
                            (building as Instance_Doghouse).Do_KickStartDog();
                            doctor.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                            doctor.Do_Despawn();
                            // In this branch the dog self-destructs instead of despawning, unlike
                            // the other two endings.
                            dog.Do_SelfDestruct();
                        }, () =>
                        {
                            Dialogue doctorDialogue = new Dialogue(new LocString("Localization_Events", "[EVENT_DOG_DIALOGUE_3]"));
                            Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(doctor, doctorDialogue, () =>
                            {
                                doctor.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                                doctor.Do_Despawn();
                                dog.Do_Despawn();
                            }, true);
                        }, true);
                    }, (DialogueOption option) =>
                    {
                        // Compared against the yesOption that Get_DogDialogue handed back through
                        // its out parameter, which is how the chosen answer is identified.
                        willTakeDog = option == yesOption;
                    }, autoLeaveAfterDialogue: false);
            });
        }

        private static Dialogue Get_DogDialogue(out DialogueOption yesOption)
        {
            // Root line with two player responses, yes added first and no second, each carrying
            // its own follow-up dialogue.
            Dialogue dialogue = new Dialogue(new LocString("Localization_Events", "[EVENT_DOG_DIALOGUE_0]"));

            // [ YES ]
            yesOption = new DialogueOption(new LocString("Localization_Events", "[EVENT_DOG_OPTION_0]"),
                new Dialogue(new LocString("Localization_Events", "[EVENT_DOG_DIALOGUE_1]")));

            // [ NO ]
            DialogueOption noOption = new DialogueOption(new LocString("Localization_Events", "[EVENT_DOG_OPTION_1]"),
                new Dialogue(new LocString("Localization_Events", "[EVENT_DOG_DIALOGUE_2]")));

            // [ RESPONSES ]
            dialogue.playerResponses.Add(yesOption);
            dialogue.playerResponses.Add(noOption);

            return dialogue;
        }

        private void do_PlayLawnmowerEvent()
        {
            CharacterInstance_Human salesman = null;
            Dialogue dialogue = null;
            bool willBuyLawnmower = false;
            DialogueOption yesOption = null;
            // Price shown in the opening line; the local function below captures it, and it is
            // assigned before that function is called.
            int costs = 500;

            // [ CREATE DIALOGUE ]
            dialogue = Get_LawnmowerDialogue(out yesOption);
            
            // [ SPAWN SALESMAN ]
            Singleton<CharacterManager>.Instance.Get_Character(CharacterIdentity.Salesman, (CharacterInstance_Human instance) =>
            {
                salesman = instance;
                salesman.Do_DialogueRoutine(dialogue, ExclemationState.Blue, 
                    () =>
                    {
                        // The lawnmower unlock is added whatever the player answered, before the
                        // choice is even checked.
                        Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Buildings_Lawnmower);
                        
                        if (willBuyLawnmower)
                        {
                            Window_Shed.Do_Build(BuildingDatabase.Get_Entry("lawnmowerbase"), building =>
                            {
                                // Runs the new building's start-of-day logic for the current day
                                // right away, since it was placed during a start-of-day event.
                                building.On_StartOfDay(Singleton<TimeManager>.Instance.CurrentDay);
                                salesman.CharacterModel.Do_SetInteractable(false);
                                salesman.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                                salesman.Do_Despawn();
                            }, () =>
                            {
                                Dialogue salesmanDialogue = new Dialogue(new LocString("Localization_Events", "[EVENT_LAWNMOWER_DIALOGUE_3]"));
                                Singleton<AvatarSpeech>.Instance.Do_PlayDialogue(salesman, salesmanDialogue, () =>
                                {
                                    salesman.CharacterModel.Do_SetInteractable(false);
                                    salesman.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                                    salesman.Do_Despawn();
                                }, false);
                            }, false);
                            // Returning here leaves cleanup to the build callbacks, so the shared
                            // cleanup below does not despawn the salesman ahead of them or a
                            // second time.
                            return;
                        }

                        salesman.CharacterModel.Do_SetInteractable(false);
                        salesman.CharacterModel.Do_SetExclemationState(ExclemationState.NONE);
                        salesman.Do_Despawn();
                    }, (DialogueOption option) =>
                    {
                        // Same pattern as the dog event: the end callback reads this flag, which
                        // stays false for the no option.
                        willBuyLawnmower = option == yesOption;
                    }, autoLeaveAfterDialogue: false);
            });

            // A local function, callable above its declaration; it formats costs into the opening
            // line through FinanceManager.Do_FormatMoney.
            Dialogue Get_LawnmowerDialogue(out DialogueOption yesResponse)
            {
                Dialogue lawnmowerDialogue = new Dialogue(new LocString("Localization_Events",
                    "[EVENT_LAWNMOWER_DIALOGUE_0]", FinanceManager.Do_FormatMoney(costs)));

                // [ YES ]
                yesResponse = new DialogueOption(new LocString("Localization_Events", "[EVENT_LAWNMOWER_OPTION_0]"),
                    new Dialogue(new LocString("Localization_Events", "[EVENT_LAWNMOWER_DIALOGUE_1]")));

                // [ NO ]
                DialogueOption noOption = new DialogueOption(new LocString("Localization_Events", "[EVENT_LAWNMOWER_OPTION_1]"),
                    new Dialogue(new LocString("Localization_Events", "[EVENT_LAWNMOWER_DIALOGUE_2]")));

                // [ RESPONSES ]
                lawnmowerDialogue.playerResponses.Add(yesResponse);
                lawnmowerDialogue.playerResponses.Add(noOption);

                return lawnmowerDialogue;
            }
        }
    }
}
