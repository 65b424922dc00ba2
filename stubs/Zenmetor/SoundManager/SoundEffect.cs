// Stand-in for the Zenmetor framework's sound effects: the ISoundEffect / ISoundEffectInstance that SoundManager hands
// out; they record their plays with the manager.
using UnityEngine;

namespace Zenmetor.SoundManager
{
	sealed class SoundEffect : ISoundEffect
	{
		readonly SoundManager manager;
		readonly string name;

		public SoundEffect(SoundManager manager, string name)
		{
			this.manager = manager;
			this.name = name;
		}

		public void Play()
		{
			manager.Record(name);
		}

		public void Play(Vector3 position)
		{
			manager.Record(name);
		}

		public ISoundEffectInstance SpawnInstance()
		{
			return new Instance(manager, name);
		}

		public void Dispose()
		{
		}

		sealed class Instance : ISoundEffectInstance
		{
			readonly SoundManager manager;
			readonly string name;
			bool playing;

			public Instance(SoundManager manager, string name)
			{
				this.manager = manager;
				this.name = name;
			}

			public Vector3 position { get; set; }

			public void Play()
			{
				manager.Record(name);
				if (!playing)
					manager.Started(name);
				playing = true;
			}

			public void Stop()
			{
				if (playing)
					manager.Stopped(name);
				playing = false;
			}

			public void Dispose()
			{
				Stop();
			}
		}
	}
}
