/*
 * Base for HUD parts bound to one player, with hooks run after the player is set and before it is
 * cleared.
 */
using UnityEngine;

public abstract class HudComponent : MonoBehaviourExt
{
	protected Player _player;

	public void RegisterPlayer( Player player )
	{
		if ( _player != null )
			return;
		
		_player = player;
		OnPlayerRegistered();
	}

	public void UnregisterPlayer()
	{
		OnPlayerUnregistered();
		_player = null;
	}

	public virtual void OnLayout()
	{		
	}

	protected virtual void OnPlayerRegistered()
	{
	}

	protected virtual void OnPlayerUnregistered()
	{
	}
}
