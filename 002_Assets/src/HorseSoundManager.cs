/*
 * Plays horse sounds. A neigh plays on request at a given transform. A background loop, every 3 to
 * 10 seconds, may play one random clip from a random horse.
 */
using System.Collections;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
	public class HorseSoundManager : Singleton<HorseSoundManager>
	{
		[System.Serializable]
		private class HorseSound
		{
			public AudioClip soundEffect;
			public float volume = 1;
			public int randomWeight = 1;
		}

		[SerializeField] private HorseSound[] randomSounds;
		[SerializeField] private AudioClip neighSound;

		private void Start()
		{
			StartCoroutine(routine_RandomSound());
		}

		public void Do_PlayNeigh(Transform positionTransform)
		{
			AudioManager.Do_Play(neighSound, AudioManager.Channel.SFX, positionTransform);
		}

		private IEnumerator routine_RandomSound()
		{
			while (true)
			{
				yield return new WaitForSeconds(Random.Range(3f, 10f));

				if(Instance_Horse.Get_InstanceCount() == 0) continue;

				// The integer Range returns 0 to 19, so the chance grows with horse count. With 5
				// horses a sound plays 5 times in 20; with 20 or more horses it plays every time.
				if (Random.Range(0, 20) < Instance_Horse.Get_InstanceCount())
				{
					var sound = randomSounds[Random.Range(0, randomSounds.Length)];
					AudioManager.Do_Play(sound.soundEffect, AudioManager.Channel.SFX, Instance_Horse.Get_RandomInstance().transform, sound.volume);
				}
			}
			// ReSharper disable once IteratorNeverReturns
		}
	}
}
