/*
 * A building that spawns a lawnmower character at its spawn point each day start and on placement.
 * givesProLawnmower chooses the pro variant.
 */
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_LawnmowerBase : Instance_Building
    {
        [Header("Lawnmower base")]
        [SerializeField] private Transform spawnPoint;
        [SerializeField] private Transform startPoint;
        [SerializeField] private bool givesProLawnmower;

        public override void On_StartOfDay(int day)
        {
            base.On_StartOfDay(day);
            do_SpawnLawnmower();
        }

        public override void On_Placed()
        {
            do_SpawnLawnmower();
        }

        /// <summary>
        /// Requests the chosen lawnmower character, spawns it between the spawn and start points,
        /// and starts its behaviour.
        /// </summary>
        private void do_SpawnLawnmower()
        {
            CharacterIdentity id = givesProLawnmower ? CharacterIdentity.LawnmowerPro : CharacterIdentity.Lawnmower;
            CharacterInstance_Lawnmower lawnmower = MiriNor.Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Lawnmower>(
                id);
            lawnmower.Do_Spawn(spawnPoint, startPoint);
            lawnmower.Do_StartBehaviour();
        }
    }
}
