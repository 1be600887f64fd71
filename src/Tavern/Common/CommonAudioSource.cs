using UnityEngine;

namespace Tavern.Common
{
	/// <summary>
	/// The interface sounds, played through the AudioSource beside this component.
	/// </summary>
	public class CommonAudioSource : MonoBehaviour
	{
		public AudioClip OK, NG, Beep, Money, Unlock;

		public void PlayOK() { play(OK); }
		public void PlayNG() { play(NG); }
		public void PlayBeep() { play(Beep); }
		public void PlayMoney() { play(Money); }
		public void PlayUnlock() { play(Unlock); }

		void play(AudioClip clip)
		{
			GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}
}
