/*
 * A List of UIAnimation with helpers that play, stop or query each non-null entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAnimationList : List<UIAnimation>
{
	public UIAnimationList(int capacity)
		: base(capacity)
	{
	}

	public void Play()
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i] != null) this[i].Play();
		}
	}

	public void Stop()
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i] != null) this[i].Stop();
		}
	}

	public void StopAndClear()
	{
		Stop();
		Clear();
	}

	public UIAnimation GetLongest()
	{
		UIAnimation longest = null;
		for (int i = 0; i < Count; i++)
		{
			UIAnimation anim = this[i];
			// The first non-null entry is always taken. A later one replaces it only when it is
			// not looped and is strictly longer, so for a looped 2 followed by a 5 and a 3, the
			// result is the 5.
			if (anim != null && (longest == null || !anim.looped && anim.totalDuration > longest.totalDuration))
			{
				longest = anim;
			}
		}
		return longest;
	}

	public void PopulateFrom(GameObject gameObject)
	{
		PopulateFrom(gameObject, false);
	}

	public void PopulateFrom(GameObject gameObject, bool childs)
	{
		// The true argument also collects components on inactive children. Results are appended
		// without clearing the list.
		UIAnimation[] anims = childs ? gameObject.GetComponentsInChildren<UIAnimation>(true) : gameObject.GetComponents<UIAnimation>();
		for (int i = 0; i < anims.Length; i++)
		{
			Add(anims[i]);
		}
	}

	public bool IsPlaying()
	{
		for (int i = 0; i < Count; i++)
		{
			// Animations on inactive objects count as not playing, whatever their flag says.
			if (this[i] != null && this[i].gameObject.activeInHierarchy && this[i].isPlaying) return true;
		}
		return false;
	}
}
