// Stand-in for the Zenmetor framework's Zenmetor.SoundManager.SoundManager: hands out named sound effects and keeps
// what plays, at which volume; nothing is heard.
using System.Collections.Generic;

namespace Zenmetor.SoundManager
{
	public class SoundManager
	{
		/// <summary>How many of the latest plays it keeps.</summary>
		public const int PlayedCapacity = 64;

		/// <summary>One play: which sound and at which volume.</summary>
		public struct PlayRecord
		{
			public string Name;
			public float Volume;

			public override string ToString()
			{
				return Name + " @" + Volume;
			}
		}

		readonly Queue<PlayRecord> played = new Queue<PlayRecord>();
		readonly List<string> playing = new List<string>();

		public static SoundManager Instance { get; private set; }

		public static void Init()
		{
			if (Instance == null)
				Instance = new SoundManager();
		}

		SoundManager()
		{
			VolumeMusic = 1f;
			VolumeSounds = 1f;
		}

		public float VolumeMusic { get; set; }
		public float VolumeSounds { get; set; }
		public bool IsPaused { get; private set; }

		/// <summary>A sound effect by name, or null for no name.</summary>
		public ISoundEffect GetEffect(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			return new SoundEffect(this, name);
		}

		public void PauseSoundSystem(float fadeTime)
		{
			IsPaused = true;
		}

		public void ResumeSoundSystem(float fadeTime)
		{
			IsPaused = false;
		}

		internal void Record(string name)
		{
			if (IsPaused)
				return;
			if (played.Count == PlayedCapacity)
				played.Dequeue();
			played.Enqueue(new PlayRecord { Name = name, Volume = VolumeSounds });
		}

		internal void Started(string name)
		{
			playing.Add(name);
		}

		internal void Stopped(string name)
		{
			playing.Remove(name);
		}
	}
}
