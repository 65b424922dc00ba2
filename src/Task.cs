/*
 * One mission objective, whose kind comes from its children when OnStarted calls Restart. Named
 * children come first, then KillBoss, WaitForAction and Character components; they set the type,
 * the target, the HUD flags, the hint arrows and the outlines. Entering an area, tapping, using or
 * a periodic check in Update sends OnTaskCompleted upwards. OnFinished then hides overlays, raises
 * onTaskCompleted and detaches from kill events. On onslaught missions the task text goes to the
 * HUD at restart and after each kill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Task : MonoBehaviourExt
{
	public enum Type
	{
		Unknown,
		GetItem,
		ActivateItem,
		GotoArea,
		KillBoss,
		KillAll,
		KillAmount,
		KillQuantity,
		KillEnemies,
		RescueSurvivor,
		WaitForAction,
		CutScene,
		Arena
	}
	
	[Localize]
	public string text = "do something!";
	/// <summary>
	/// Not serialized, so it starts each load at Unknown; only Restart assigns it.
	/// </summary>
	[NonSerialized]
	public Type type;
	public bool soundWhenCompleted = true;

	UnityEngine.GameObject target;
	HintArrow hintArrow; // current arrow
	bool isTargetDynamic;
	bool isTextDynamic;
	bool isTargetTrackable;
	bool waitForFollowingSurvivors;
	/// <summary>
	/// For KillAll: the child characters not yet reported dying; Restart seeds it and
	/// OnCharacterDying shrinks it.
	/// </summary>
	HashSet<Character> enemiesToBeKilled = new HashSet<Character>();
	
	public UnityEngine.GameObject GetTarget() { return target; }
	public HintArrow GetTargetHintArrow() { return hintArrow; }
	public bool IsTargetDynamic() { return isTargetDynamic; }
	public bool IsTextDynamic() { return isTextDynamic; }
	public bool IsTargetTrackable() { return isTargetTrackable; }
	public string GetText()
	{
		// The KillEnemies text comes from the component on the target, so the target must carry
		// one.
		if (type == Type.KillEnemies)
		{
			return target.GetComponent<KillEnemies>().GetText();
		}
		return SubText(Zenmetor.Localization.Strings.GetString(text));
	}

	void Awake()
	{
		LogTo("Mission.Task");
	}

	protected virtual void OnStarted()
	{
		// Restart runs before subscribing, so type and target are set before a kill event calls
		// GetText.
		Restart();
		Subscribe(true);
	}

	void Restart()
	{
		target = null;
		UnityEngine.GameObject hintTarget;
		UnityEngine.GameObject item;
		UnityEngine.GameObject itemToActivate;
		UnityEngine.GameObject bossWithOutline;

		// deduce type and target from kid names
		if ((target = bossWithOutline = Util.QuickFindChild(this, "GetItem")) != null)
		{
			type = Type.GetItem;
		}
		else if ((target = bossWithOutline = Util.QuickFindChild(this, "ActivateItem")) != null)
		{
			type = Type.ActivateItem;
		}
		else if ((target = bossWithOutline = Util.QuickFindChild(this, "GotoArea")) != null)
		{
			type = Type.GotoArea;
		}
		else if ((target = bossWithOutline = Util.QuickFindChild(this, "KillAmount")) != null)
		{
			type = Type.KillAmount;
		}
		else if ((target = bossWithOutline = Util.QuickFindChild(this, "KillQuantity")) != null)
		{
			type = Type.KillQuantity;
		}
		else if ((target = bossWithOutline = Util.QuickFindChild(this, "KillEnemies")) != null)
		{
			type = Type.KillEnemies;
		}
		else if ((target = bossWithOutline = Util.QuickFindChild(this, "CutScene")) != null)
		{
			type = Type.CutScene;
			target = null;
		}
		else if ((target = bossWithOutline = Util.FindChildWithComponent<KillBoss>(this)) != null)
		{
			type = Type.KillBoss;
		}
		else if ((target = Util.FindChildWithComponent<WaitForAction>(this)) != null)
		{
			type = Type.WaitForAction;
		}
		else if (Util.FindChildWithComponent<Character>(this))
		{
			type = Type.KillAll;
		}
		else
		{
			log.Warn(gameObject, "unknown task's type for '{0}'", name);
		}

		isTargetDynamic = type == Type.KillBoss;
		isTextDynamic = type == Type.KillAmount || type == Type.KillQuantity || type == Type.Arena;
		isTargetTrackable =
			type == Type.GetItem ||
			type == Type.ActivateItem ||
			(type == Type.GotoArea && target.GetComponent<GotoArea>() && target.GetComponent<GotoArea>().showArrow);

		if (type == Type.KillAll)
		{
			// A snapshot of the characters under the task now; characters added later count only
			// after another Restart.
			enemiesToBeKilled = new HashSet<Character>(GetComponentsInChildren<Character>());
		}

		// show hint arrows
		if (type == Type.GetItem ||
		    (type == Type.GotoArea && target.GetComponent<GotoArea>() && target.GetComponent<GotoArea>().showArrow))
		{
			// The arrow goes to a child whose name starts with Item_ if there is one, otherwise to
			// the target itself.
			hintTarget = Util.FindCustomChild(target, n => n.name.StartsWith("Item_")) ?? target;
			item = HintArrow.Create(hintTarget);
		}

		// Picks the first HintArrow anywhere under this task, whether or not it was just created.
		hintArrow = GetComponentInChildren<HintArrow>();
		// Outline colours: white for an item to get, yellow for the Item_ child of an item to
		// activate, and red for a boss and for each KillAll enemy.
		if (type == Type.GetItem)
		{
			Singleton.visual.ShowOutline(target, new UnityEngine.Color(1, 1, 1), true);
		}
		else if (type == Type.ActivateItem)
		{
			if ((itemToActivate = Util.FindCustomChild(this, n => n.name.StartsWith("Item_"))) != null)
			{
				Singleton.visual.ShowOutline(itemToActivate, new UnityEngine.Color(1, 1, 0), true);
			}
		}
		else if (type == Type.KillBoss)
		{
			Singleton.visual.ShowOutline(target, new UnityEngine.Color(1, 0, 0), true);
		}
		else if (type == Type.KillAll)
		{
			foreach (Character enemy in enemiesToBeKilled)
			{
				Singleton.visual.ShowOutline(enemy.gameObject, new UnityEngine.Color(1,0,0), true);
			}
		}

		if (Scene.Mission.mission.IsOnslaught() && Singleton.nui.hud != null)
		{
			Singleton.nui.hud.ShowTaskMessage(GetText());
		}
	}

	void Subscribe(bool subscribe)
	{
		// The flag stops the handler from being attached twice, since OnStarted can run again, and
		// lets both OnFinished and OnDestroy unsubscribe.
		if (subscribe && !_subscribed)
		{
			Singleton.events.onKill += OnKill;
			_subscribed = true;
		}
		else if (!subscribe && _subscribed)
		{
			// When Singleton.Exists() is false the detach is skipped, but the flag is still
			// cleared.
			if (Singleton.Exists())
			{
				Singleton.events.onKill -= OnKill;
			}
			_subscribed = false;
		}
	}
	bool _subscribed;

	void OnKill(Character killer, Character victim, DamageInfo damage)
	{
		if (Scene.Mission.mission.IsOnslaught() && Singleton.nui.hud != null)
		{
			Singleton.nui.hud.ShowTaskMessage(GetText());
		}
	}

	protected virtual void OnFinished()
	{
		// Rescue tasks keep their overlays; every other type runs HideOverlays on this object.
		if (type != Task.Type.RescueSurvivor)
		{
			Singleton.visual.HideOverlays(gameObject);
		}

		Singleton.events.onTaskCompleted(this);
		Subscribe(false);
	}

	void OnDestroy()
	{
		Subscribe(false);
	}

	void OnEnterArea(AreaVisitInfo info)
	{
		// Only the player counts, and the area's name must match the type: TriggeringArea for
		// GetItem, GotoArea for GotoArea, RescueArea for RescueSurvivor.
		if ((info.visitor is Player) && type == Task.Type.GetItem && info.area.name == "TriggeringArea")
		{
			SendMessageUpwards("OnTaskCompleted");
		}
		else if ((info.visitor is Player) && type == Task.Type.GotoArea && info.area.name == "GotoArea")
		{
			// A GotoArea task does not finish here; Update sends completion once Util.DoRarely
			// with 0.5 lets its check through.
			waitForFollowingSurvivors = true;
		}
		else if ((info.visitor is Player) && type == Task.Type.RescueSurvivor && info.area.name == "RescueArea")
		{
			SendMessageUpwards("OnTaskCompleted");
		}
	}

	void OnUiTap()
	{
		// A tap completes a GetItem task only within 4 units of the target.
		if (type == Task.Type.GetItem && UnityEngine.Vector3.Distance(Scene.Player.transform.position, target.transform.position) < 4f)
		{
			SendMessageUpwards("OnTaskCompleted");
		}
	}

	string SubText(string text)
	{
		var status = string.Empty;
		if (text.Contains("{0}") && status != string.Empty)
		{
			return string.Format(text, status);
		}
		else if (status != string.Empty )
		{
			return string.Format("{0} ({1})", text, status);
		}
		return text;
	}

	public string DebugInfo()
	{
		string additional = string.Empty;
		if (type == Type.GetItem || type == Type.ActivateItem)
		{
			UnityEngine.GameObject item = Util.FindCustomChild(this, n => n.name.StartsWith("Item_"));
			if (item != null)
			{
				additional = string.Format("{0} at {1}", item.name, item.transform.position.ToString("0"));
			}
		}
		else if (type == Type.GotoArea)
		{
			additional = string.Format("to {0}", transform.position.ToString("0"));
		}
		else if (type == Type.KillBoss)
		{
			additional = string.Format("{0} at {1}", target.name, target.transform.position);
		}
		else if (type == Type.KillAll)
		{
			additional = string.Format("left - scenarios: {0}, enemies: {1}, attacking: {2}, specials: {3}",
				-1,
				enemiesToBeKilled.Count,
				-1,
				-1);
		}
		else if (type == Type.KillAmount)
		{
			additional = "-";
		}
		else if (type == Type.KillQuantity)
		{
			additional = "-";
		}
		else if (type == Type.KillEnemies)
		{
			additional = "-";
		}
		else if (type == Type.RescueSurvivor)
		{
			additional = string.Format("at {0}", target.transform.position.ToString("0"));
		}
		else if (type == Type.WaitForAction)
		{
			additional = string.Format("for {0}", target.GetComponent<WaitForAction>().type.ToString());
		}
		else if (type == Type.CutScene)
		{
			additional = "-";
		}
		else
		{
			additional = "?";
		}
		return string.Format("{0}, {1}", type.ToString(), additional);
	}

	void OnUse(UnityEngine.GameObject obj)
	{
		SendMessageUpwards("OnTaskCompleted");
	}

	void OnScenarioCompleted(UnityEngine.GameObject scenario)
	{
	}

	void OnCharacterDying(Character character)
	{
		if (type == Task.Type.KillAll)
		{
			if (enemiesToBeKilled.Contains(character))
			{
				enemiesToBeKilled.Remove(character);
			}
        }
    }

	void OnSpawnedKillBoss(UnityEngine.GameObject obj)
	{
        if (type == Task.Type.KillAll)
        {
		    // Restart works everything out again. KillBoss is checked before Character, so a
		    // spawned KillBoss child under this task makes it a KillBoss task.
		    Restart();
        }
    }
	
	public void ReportAction(WaitForAction.Type type, string argument)
	{
		// The parameter hides the field, hence this.type; actions reach the first child
		// WaitForAction only on WaitForAction tasks.
		if (this.type == Task.Type.WaitForAction)
		{
			GetComponentInChildren<WaitForAction>().ReportAction(type, argument);
		}
	}
	
	protected virtual void Update()
	{
        if (type == Task.Type.KillAll && Util.DoRarely(this, "recheck_all_killed", 1f))
        {
            // KillAll finishes only when both its own set and the scene's enemy list are empty;
            // the check runs under Util.DoRarely with 1.
            if (!(enemiesToBeKilled.Count > 0) && 
                !(Scene.Enemies.Count > 0))
            {
                SendMessageUpwards("OnTaskCompleted");
            }
        }
		
        if (waitForFollowingSurvivors && Util.DoRarely(this, "wait_for_survivor", 0.5f))
        {
            SendMessageUpwards("OnTaskCompleted");
        }
    }
}
