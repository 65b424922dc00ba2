/*
 * A Human whose plain staying state becomes a frightened one that plays a fear animation and now
 * and then calls for help. When rescued, it updates the score, thanks the player and walks behind
 * the player.
 */
using UnityEngine;

public class Hostage : Human {
	
	protected class Feared : Staying {
	}
	
	protected override Character.CharState Specify (CharState state)
	{
		// An exact type match, so Feared and other Staying subclasses pass through unchanged
		// rather than being replaced again.
		if (state.GetType () == typeof(Staying)) {
			return new Feared ();
		}
		
		return base.Specify (state);
	}
	
	protected override void OnEnter (CharState state)
	{
		if (state is Feared) {
			StartAnimatorAction (AnimatorActions.Fear);
		}
		
		base.OnEnter (state);
	}
	
	protected override void OnUpdate (CharState state)
	{
		if (state is Feared) {
			string[] fear_texts = new string[] {
				Zenmetor.Localization.Strings.GetString ("Help!"),
				Zenmetor.Localization.Strings.GetString ("Help me!"),
				Zenmetor.Localization.Strings.GetString ("Save me!")};
			
			if (Util.ChancePerTime (20f, this, "on_hurt_text", 1f))
				Report (Util.RandomFrom (fear_texts));
		}
		
		base.OnUpdate (state);
	}
	
	protected override void OnLeave (CharState state)
	{
		if (state is Feared) {
			// Ends the fear animation started in OnEnter.
			FinishAnimatorAction ();
		}
		
		base.OnLeave (state);
	}
	
	public void OnWasRescued ()
	{
		Scene.Score.OnHostageWasRescued (this);
		
		string[] text = {Zenmetor.Localization.Strings.GetString ("Thanks!"),
			Zenmetor.Localization.Strings.GetString ("I am free!"),
			Zenmetor.Localization.Strings.GetString ("Freedom!"),
			Zenmetor.Localization.Strings.GetString ("Thanks for rescuing me!"),
			Zenmetor.Localization.Strings.GetString ("Thanks for saving me!"),
			Zenmetor.Localization.Strings.GetString ("Finally, I am free!")};
		Report (Util.RandomFrom (text));
		
		// A point three direction-lengths behind the player, opposite the mission's fighting
		// direction.
		Vector3 pos = Scene.Player.transform.position - 3 * Scene.Mission.FightingDir ();
		MoveTo (pos);
	}
	
	protected override float ModifyDamage (float damage, DamageInfo info)
	{
		// Hostages take no damage from any source.
		return 0;
	}
}
