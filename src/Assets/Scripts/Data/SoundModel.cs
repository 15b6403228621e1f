using DorlaVia.Utils;
using UnityEngine;

namespace Assets.Scripts.Data
{
	/// <summary>
	/// The game's sound effects, set on the component.
	/// </summary>
	public class SoundModel : Singleton<SoundModel>
	{
		public AudioClip ButtonClick;
		public AudioClip ChestOpened;
		public AudioClip RandomCardFlip;
		public AudioClip UpgradeBought;
		public AudioClip MatchStart;
		public AudioClip[] GoalsHappened;

		/// <summary>
		/// Null for no clips.
		/// </summary>
		public AudioClip GetRandomClip(AudioClip[] clips)
		{
			return clips == null || clips.Length == 0 ? null : clips[Random.Range(0, clips.Length)];
		}
	}
}
