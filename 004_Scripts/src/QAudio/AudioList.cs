/*
 * Asset that maps names to arrays of alternative clips. GetClipByName returns a random clip from
 * the first entry whose name matches exactly and whose array is non-empty, or null if none does.
 */
using System.Collections.Generic;

using UnityEngine;

namespace MiriNor.QAudio
{
	[CreateAssetMenu(menuName = "Telrevia/Q Audio List")]
	public class AudioList : ScriptableObject
	{
		[System.Serializable]
		public struct NamedAudioClip
		{
			public string Name;
			public AudioClip[] AudioClip;
		}

		public AudioClip GetClipByName(string audioClip)
		{
			for (int i = 0; i < AudioDictionary.Count; i++)
			{
				if (AudioDictionary[i].Name.Equals(audioClip) && AudioDictionary[i].AudioClip != null && AudioDictionary[i].AudioClip.Length > 0)
				{
					// The integer Random.Range excludes its upper bound, so the index runs from 0
					// to Length-1.
					int random = Random.Range(0, AudioDictionary[i].AudioClip.Length);
					return AudioDictionary[i].AudioClip[random];
				}
			}

			return null;
		}

		public string listName = "None";
		public List<NamedAudioClip> AudioDictionary = new();
	}
}
