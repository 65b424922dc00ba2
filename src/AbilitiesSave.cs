/*
 * Keeps ability names as keys of a serializable dictionary; its controller, linked to the save by
 * BaseSave, tests for names and adds them.
 */
using System;
using System.Xml.Serialization;
using Trinity;
using UnityEngine;

[Serializable]
public class AbilitiesSave : BaseSave<AbilitiesSave, AbilitiesSave.Controller>
{
	public XmlDictionary<string, int> abilities = new XmlDictionary<string, int>();

	public class Controller
		: BaseController
	{
		public Controller()
			: base()
		{

		}

		public bool HasAbility(string item)
		{
			return _save.abilities.ContainsKey(item);
		}

		public void AddAbility(string item)
		{
			if (!_save.abilities.ContainsKey(item))
				_save.abilities.Add(item, 1);

			// Set even when the name was already present, so the next CheckFlush still reports
			// true.
			flush = true;
		}
	}


}
