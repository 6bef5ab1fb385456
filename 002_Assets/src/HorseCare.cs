/*
 * Holds serialized references to a horse instance and its hay and water objects, with no behaviour
 * of its own.
 */
using UnityEngine;

namespace SELTAVEL {
    public class HorseCare : MonoBehaviour {
        [SerializeField] private Instance_Horse horseInstance;
        [SerializeField] private GameObject hayObject;
        [SerializeField] private GameObject waterObject;
    }
}
