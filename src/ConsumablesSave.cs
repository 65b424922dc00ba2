/*
 * Stores a count per consumable id in a serializable dictionary; the controller reads, sets and
 * adjusts counts, treating a missing id as 0 and clamping every stored count to at least 0.
 */
using System;
using System.Xml.Serialization;
using Trinity;
using UnityEngine;

[Serializable]
public class ConsumablesSave : BaseSave<ConsumablesSave, ConsumablesSave.Controller>
{
	public XmlDictionary<string, int> consumables = new XmlDictionary<string, int>();

	public class Controller
		: BaseController
	{
		public Controller()
			: base()
		{

		}

		public void ChangeConsumableCount(string consumableId, int delta)
		{
			int oldCount = GetConsumableCount(consumableId);
			oldCount += delta;
			// Example: a count of 3 with delta -5 gives -2, which is clamped to 0 and stored.
			if (oldCount < 0)
				oldCount = 0;

			SetConsumableCount(consumableId, oldCount);
		}

		public void SetConsumableCount(string consumableId, int count)
		{
			count = Mathf.Max(0, count);

			if (_save.consumables.ContainsKey(consumableId))
				_save.consumables[consumableId] = count;
			else
				_save.consumables.Add(consumableId, count);

			flush = true;
		}

		public void AddConsumable(string consumableId, int count)
		{
			SetConsumableCount(consumableId, GetConsumableCount(consumableId) + count);
		}

		public int GetConsumableCount(string item)
		{
			return _save.consumables.ContainsKey(item) ? _save.consumables[item] : 0;
		}

		public XmlDictionary<string, int> GetConsumables()
		{
			// Returns the live dictionary, so edits made by the caller skip the clamping and do
			// not set flush.
			return _save.consumables;
		}
	}


}
