/*
 * Spawns a helper object beside this one and removes it once its animations stop. OnPlay marks the
 * run as looped. The first update creates the object offset by shift and scales any absolute-scale
 * end value on it, and later updates destroy it and stop this animation once nothing on it is
 * playing.
 */
using UnityEngine;

public class UIAnimationRewardFx : UIAnimation
{
	[Compact]
	public Vector3 shift;
	[Compact]
	public Vector2 scale = Vector2.one;

	private Transform _fx;
	private UIAnimation[] _anims;
	private bool _run;

	protected override void OnPlay()
	{
		_run = true;
		looped = true;
	}
	
	protected override void OnUpdate(float factor)
	{
		if (_fx == null)
		{
			if (_run)
			{
				_fx = Util.CreateGameObject("RewardAnimationFx").transform;
				_fx.parent = transform.parent;
				_fx.localPosition = transform.localPosition + shift;
				_fx.gameObject.layer = Const.LayerGui;
				_anims = _fx.GetComponents<UIAnimation>();
				foreach (UIAnimation anim in _anims)
				{
					// Vector2.Scale multiplies per axis, so to (1.2, 1.2) with scale (2, 0.5)
					// becomes (2.4, 0.6).
					if (anim is UIAnimationScaleAbsolute)
					{
						(anim as UIAnimationScaleAbsolute).to = Vector2.Scale((anim as UIAnimationScaleAbsolute).to, scale);
					}
				}
			}
			return;
		}
		
		bool hasPlay = false;
		for (int i = 0; i < _anims.Length; i++)
		{
			hasPlay |= _anims[i] != null && _anims[i].isPlaying;
		}
		// An object with no UIAnimation components is removed on the next update.
		if (!hasPlay)
		{
			Destroy(_fx.gameObject);
			_fx = null;
			_run = false;
			Stop();
		}
	}
}
