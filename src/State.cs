/*
 * Base for timed states: Update accumulates frame time, from which timeLeft and progress derive;
 * Enter and Leave record start and end times unless interrupted is set.
 */
using UnityEngine;

public abstract class State {
	public string name {
		get { return Util.ToStringShort(GetType().Name); }
	}

	public float duration { get; set; }
	public float time { get; protected set; }
	public float timeLeft {
		get { return duration - time; }
	}
	public float startTime { get; private set; }
	public float endTime { get; private set; }
	public float progress {
		// A zero duration reports progress 1 instead of dividing by zero.
		get { return duration != 0f ? time / duration : 1f; }
	}
	public bool interrupted { get; set; }
	
	public virtual void Enter() {
		if (!interrupted)
			startTime = Time.time;
	}

	public virtual void Update() {
        time += Time.deltaTime;
	}
	
	public virtual void Leave() {
		if (!interrupted)
			endTime = Time.time;
	}

	public State SetDuration(float duration) {
		this.duration = duration;
		return this;
	}
}
