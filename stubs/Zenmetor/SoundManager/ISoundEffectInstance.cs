// Stand-in for the Zenmetor framework's Zenmetor.SoundManager.ISoundEffectInstance: one playing copy of a sound (kept
// in SoundManager.Playing from Play until Stop or Dispose).
using System;
using UnityEngine;

namespace Zenmetor.SoundManager
{
	public interface ISoundEffectInstance : IDisposable
	{
		Vector3 position { get; set; }
		void Play();
		void Stop();
	}
}
