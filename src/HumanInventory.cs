/*
 * Holds a character's weapons and which one is current. On Start each id in startWeapons is looked
 * up in Singleton.data.weapons, created, parked inactive under an "Inventory" child and added to
 * the list, and the first one added becomes current. Switching deactivates the old weapon object,
 * activates the new one, reports the change to the mission if one exists, and sends OnSwitchWeapon
 * to this GameObject so other components can rebuild visuals.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class HumanInventory : MonoBehaviourExt
{
	public string[] startWeapons ;
	Weapon _currentWeapon ;
	List<Weapon> _weapons = new List<Weapon>();
	public List<Weapon> weapons { get { return _weapons; } }
	public Weapon GetWeapon(string weaponId)
	{
		// Matches the weapon's GameObject name against the id; returns null when nothing matches,
		// and the first match when names repeat.
		return _weapons.Find(w => (w.name==weaponId));
	}
	public Weapon GetWeapon(Predicate<Weapon> match)
	{
		return _weapons.Find(match);
	}
	public Weapon weapon { get { return _currentWeapon; } }
	void Awake()
	{
		LogTo ("Char.Human.Inventory") ;
	}
	void Start()
	{
		if ( startWeapons != null )
		{
			foreach ( string weapon in startWeapons )
				AddWeapon(weapon) ;
			// Reselects index 0, which AddWeapon already made current, so the activation, mission
			// report and message are sent a second time.
			SetAnyCurrentWeapon() ;
		}
	}
	public void SetCurrentWeapon ( string weaponId )
	{
		SetCurrentWeapon(GetWeapon(weaponId)) ;
	}
	public void SetCurrentWeapon ( Weapon weapon )
	{
		if (weapon == null)
			return ;
		// Refuses weapons that are not in this inventory's list, even if non-null.
		if (_weapons.IndexOf(weapon) < 0)
			return ;
		if ( _currentWeapon != null )
			_currentWeapon.gameObject.SetActive(false) ;
		
		_currentWeapon = weapon ;
		_currentWeapon.gameObject.SetActive(true) ;
		if ( Scene.Mission )
			Scene.Mission.ReportAction(WaitForAction.Type.ChangeWeapon, weapon.name) ;
		// Uses the default options, so Unity logs an error if no component on this GameObject has
		// OnSwitchWeapon.
		gameObject.SendMessage("OnSwitchWeapon", weapon) ;
	}
	public void AddWeapon ( string weaponId )
	{
		GameObject go = LoadWeapon(weaponId) ;
		if (go == null)
			return ;
		Weapon weapon = go.GetComponent<Weapon>() ;
		weapon.SetOwner ( GetComponent<Human>() ) ;
		_weapons.Add(weapon) ;
		if ( this.weapon == null )
			SetCurrentWeapon(weapon) ;
	}
	GameObject LoadWeapon ( string item )
	{
		// Unknown ids yield null, and AddWeapon then skips them without error.
		if (!Singleton.data.weapons.ContainsKey(item))
			return null ;
		Weapon weapon = Singleton.data.weapons[item].Create() ;
		AttachItem (weapon.transform) ;
		return weapon.gameObject ;
	}
	GameObject LoadItem ( string item, string path )
	{
		GameObject go = Util.CreateGameObject ( item, path ) ;
		if ( !go )
			return null ;
		AttachItem (go.transform) ;
		return go ;
	}
	void AttachItem ( Transform item )
	{
		Util.SetParent (item, Util.FindOrCreate(gameObject, "Inventory").transform) ;
		Util.Reset (item) ;
		// Items start hidden; only SetCurrentWeapon turns one on.
		item.gameObject.SetActive(false) ;
	}
	public void SetAnyCurrentWeapon ()
	{
		if ( _weapons.Count > 0 )
			SetCurrentWeapon (_weapons[0]) ;
	}
	void Update()
	{
	}
}
