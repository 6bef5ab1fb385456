/*
 * Holds a character instance and an ordered list of behaviour states for subclasses.
 */
using System.Collections.Generic;

namespace SELTAVEL {
    public class BehaviourQueue {
        protected CharacterInstance characterInstance;
        protected List<BehaviourState> behaviourQueue = new List<BehaviourState>();

    }
}
