// Stand-in for the Zenmetor framework's Zenmetor.SoundManager.ISoundEffect: a named sound that plays once or spawns
// instances; disposing it releases the handle.
using System;
using UnityEngine;

namespace Zenmetor.SoundManager
{
	public interface ISoundEffect : IDisposable
	{
		void Play();
		void Play(Vector3 position);
		ISoundEffectInstance SpawnInstance();
	}
}
