/*
 * Keeps the attached game object alive across scene loads from Awake onward.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class DontDestroyOnLoadMarker : MonoBehaviour
    {
        private void Awake() => DontDestroyOnLoad(gameObject);
    }
}
