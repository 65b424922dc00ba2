using System;
using UnityEngine;

// Watches the animator of its object through two of its layers: the base layer (the body) and the second layer (the
// hands: shooting, reloading, throwing), whose indices depend on the rig (-1: no second layer). It tells when the state
// of one of them changes and when a transition of one of them starts, and answers what they play.
public class AnimatorHelper : MonoBehaviour
{
	public event Action<AnimatorStateInfo, AnimatorStateInfo> onBaseLayerStateChanged = delegate {};
	public event Action<AnimatorStateInfo, AnimatorStateInfo> onSecondLayerStateChanged = delegate {};
	public event Action<AnimatorTransitionInfo> onBaseLayerTransitionStarted = delegate {};
	public event Action<AnimatorTransitionInfo> onSecondLayerTransitionStarted = delegate {};

	public int baseLayerIndex = 0;
	public int secondLayerIndex = 1;

	Animator _animator;
	AnimatorStateInfo _baseState;
	AnimatorStateInfo _secondState;
	bool _baseInTransition;
	bool _secondInTransition;

	void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public float secondLayerWeight
	{
		get { return secondLayerIndex >= 0 ? _animator.GetLayerWeight(secondLayerIndex) : 0.0f; }
		set
		{
			if (secondLayerIndex >= 0)
			{
				_animator.SetLayerWeight(secondLayerIndex, value);
			}
		}
	}

	public bool isBaseLayerInTransition
	{
		get { return _animator.IsInTransition(baseLayerIndex); }
	}

	public bool IsFirstLayerPlayingAnimWithTag(int tagHash)
	{
		return _animator.GetCurrentAnimatorStateInfo(baseLayerIndex).tagHash == tagHash;
	}

	public bool IsSecondLayerPlayingAnimWithTag(int tagHash)
	{
		return secondLayerIndex >= 0 && _animator.GetCurrentAnimatorStateInfo(secondLayerIndex).tagHash == tagHash;
	}

	// moves the root to a place and a rotation by the time the base layer's state reaches 'targetNormalizedTime'
	public void MatchRootTarget(Vector3 position, Quaternion rotation, float targetNormalizedTime)
	{
		_animator.MatchTarget(position, rotation, AvatarTarget.Root, new MatchTargetWeightMask(Vector3.one, 1.0f), 0.0f, targetNormalizedTime);
	}

	void Update()
	{
		if (_animator == null || !_animator.enabled)
		{
			return;
		}

		Watch(baseLayerIndex, ref _baseState, ref _baseInTransition, onBaseLayerStateChanged, onBaseLayerTransitionStarted);
		if (secondLayerIndex >= 0)
		{
			Watch(secondLayerIndex, ref _secondState, ref _secondInTransition, onSecondLayerStateChanged, onSecondLayerTransitionStarted);
		}
	}

	void Watch(int layer, ref AnimatorStateInfo state, ref bool inTransition,
		Action<AnimatorStateInfo, AnimatorStateInfo> stateChanged, Action<AnimatorTransitionInfo> transitionStarted)
	{
		AnimatorStateInfo from = state;
		state = _animator.GetCurrentAnimatorStateInfo(layer);
		if (state.nameHash != from.nameHash)
		{
			stateChanged(from, state);
		}

		bool transition = _animator.IsInTransition(layer);
		if (transition && !inTransition)
		{
			transitionStarted(_animator.GetAnimatorTransitionInfo(layer));
		}
		inTransition = transition;
	}
}
