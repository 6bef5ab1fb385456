/*
 * A doghouse that keeps a single dog character alive near its spawn point. The dog is recreated
 * when the doghouse is placed, at each day start, and when Do_KickStartDog is called.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_Doghouse : Instance_Building
    {
        [Header("Doghouse")]
        [SerializeField] private Transform spawnPoint;
        
        private CharacterInstance_Dog dog;

        public void Do_KickStartDog()
        {
            do_CreateDog();
        }
        
        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);
            do_CreateDog();
        }

        public override void On_Placed()
        {
            do_CreateDog();
        }

        /// <summary>
        /// Any current dog is destroyed first. The new dog arrives through a callback, which stores
        /// it, puts it at the spawn point facing the same way, makes it interactable and starts its
        /// behaviour.
        /// </summary>
        private void do_CreateDog()
        {
            if (dog != null)
            {
                dog.Do_SelfDestruct();
                dog = null;
            }
            
            Singleton<CharacterManager>.Instance.Get_Character(CharacterIdentity.Dog, (CharacterInstance_Dog dog) =>
            {
                this.dog = dog;
                dog.CharacterModel.transform.position = spawnPoint.position;
                dog.CharacterModel.transform.forward = spawnPoint.forward;
                dog.CharacterModel.Do_SetInteractable(true);
                dog.Do_StartBehaviour();
            });
        }
    }
}
