/*
 * Builds and holds the consumable instances a player owns. On Awake it walks the ids listed in
 * Singleton.playerInfo.consumables and looks each one up in Singleton.data.consumables. For each
 * match it creates an instance, applies the summed upgrade stats and binds it to the Player on the
 * same object. The lookup methods then search that list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PlayerConsumables : MonoBehaviour {
	private Player _player;
	private List<Consumable> _consumables = new List<Consumable>();

	/////////////////////////////////////////////////////////////////
	// CACHED REFERENCES
	/////////////////////////////////////////////////////////////////
	
	public Consumable GetConsumable(string consumableId) {
		return _consumables.Find(c => c.id == consumableId);
	}

	/// <summary>
	/// Useful to find consumable by custom filter.
	/// </summary>
	public Consumable GetConsumable(Predicate<Consumable> match) {
		return _consumables.Find(match);
	}

	/// <summary>
	/// Generic way to get consumable instance
	/// </summary>
	public T GetConsumable<T>() where T : Consumable {
		// Compares exact runtime types, so an instance of a subclass of T is not returned.
		var result = GetConsumable(c => c.GetType() == typeof(T));
		return result != null ? result as T : null;
	}
	
	public List<Consumable> consumables {
		get { return _consumables; }
	}
	
	private void Awake() {
		_player = GetComponent<Player>();

		var summaryUpgrades = Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade();

		foreach (var kvp in Singleton.playerInfo.consumables.GetConsumables()) {
			var id = kvp.Key;
			ConsumableData data;
			// Ids without a data entry are skipped.
			Singleton.data.consumables.TryGetValue(id, out data);
			if (data != null) {
				var instance = data.Create();
				instance.ApplyUpgrade(summaryUpgrades);
				instance.Init(_player);
				_consumables.Add(instance);
			}
		}
	}

	/////////////////////////////////////////////////////////////////
	// BEHAVIOUR
	/////////////////////////////////////////////////////////////////

	public void Consume(string itemName) {

	}
}
