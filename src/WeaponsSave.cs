/*
 * Tracks owned weapons and the equipped one. CheckPersistence reconciles the save with game data
 * in order: it drops weapons that are no longer defined, guarantees the start weapon, and then
 * makes sure the equipped weapon is both defined and owned, so that GetEquippedWeaponData can
 * index Singleton.data.weapons directly.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;

using Zenmetor.RuntimeDataProtection;
public class WeaponsSave : BaseSave<WeaponsSave, WeaponsSave.Controller>
{
	public string equippedWeapon;
	
	/// <summary>
	/// Owned weapon ids. AddWeapon stores 1 as the value.
	/// </summary>
	public XmlDictionary< string, int > weapons = new XmlDictionary<string, int>();
	
	public class Controller : BaseController
	{
		public System.Action<string> onWeaponEquipped = (a)=>{};
		
		public void CheckPersistence()
		{
			Data data = Singleton.data;
			
			//если есть оружие, которое удалили, удалим его и из здесь
			List<string> weaponsToCheckRemove = new List<string>( _save.weapons.Keys );
			foreach( var weaponInSave in weaponsToCheckRemove )
			{
				if( !data.weapons.ContainsKey( weaponInSave ) )
				{
					_save.weapons.Remove( weaponInSave );
				}
			}
			
			
			
			// Ensuring the start weapon is present first means First() below has at least one
			// entry.
			if( !_save.weapons.ContainsKey( Singleton.data.common.startWeapon ) )
			{
				AddWeapon( Singleton.data.common.startWeapon );
			}

			
			//всегда в equippedWeapon лежит валидная, присутствующая в _save.weapons, существующая в data.weapons, штука
			if( !data.weapons.ContainsKey( _save.equippedWeapon ) )
			{
				// An equipped id missing from data falls back to the first owned weapon. An id
				// known to data but not owned is granted by the next step instead.
				_save.equippedWeapon = _save.weapons.First().Key;
			}
	
			if( !_save.weapons.ContainsKey( _save.equippedWeapon ) )
			{
				AddWeapon( _save.equippedWeapon );
			}
	
		}
		
		public bool HasWeapon( string item )
		{
			return _save.weapons.ContainsKey( item );
		}
		
		public void AddWeapon( string item )
		{
			// Adding a weapon that is already owned changes nothing but still sets flush.
			if( !_save.weapons.ContainsKey( item ) )
			{
				_save.weapons.Add( item, 1 );
			}
			
			flush = true;
		}
		
		//надеемся, что UI позаботиться о том, чтобы не передавали ерунду
		public void EquipWeapon( string weapon )
		{
			// Unowned weapons are ignored silently, and the callback is not invoked.
			if ( !HasWeapon( weapon ) ) return;
			
			_save.equippedWeapon = weapon;
			
			onWeaponEquipped( weapon );
			
			flush = true;
		}
		
		public bool IsEquipped( string weapon )
		{
			return _save.equippedWeapon == weapon;
		}
		
		public string GetEquippedWeapon()
		{
			return _save.equippedWeapon;
		}
		
		public WeaponData GetEquippedWeaponData()
		{
			return Singleton.data.weapons[GetEquippedWeapon()];
		}
		
		/// <summary>
		/// Returns a new array of the owned ids.
		/// </summary>
		public string[] EnumerateWeapons()
		{
			return _save.weapons.Keys.ToArray();
		}
	}
}
