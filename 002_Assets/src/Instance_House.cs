/*
 * A house building that exposes its computer and radio to other code and does nothing when its
 * context window is asked for.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Instance_House : Instance_Building
    {
        public ComputerInstance Computer => computer;
        public RadioInstance Radio => radio;
        
        [Header("House")]
        [SerializeField] private ComputerInstance computer;
        [SerializeField] private RadioInstance radio;

        public override void Do_ShowContextWindow()
        {
            
        }
    }
}
