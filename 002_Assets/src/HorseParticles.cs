/*
 * Switches the heart particle object on and plays it, also from an inspector button.
 */
using UnityEngine;
using NaughtyAttributes;

namespace SELTAVEL {
public class HorseParticles : MonoBehaviour {
    [SerializeField] ParticleSystem heartParticles;
    
    [Button("Play hearts")]
    public void Do_PlayHearts() {
        heartParticles.gameObject.SetActive(true);
        heartParticles.Play();
    }
}
}
