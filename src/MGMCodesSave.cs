/*
 * Records codes as keys of a serializable dictionary; its controller tests whether a code is
 * present and adds new ones with value 1.
 */
using System;
using System.Xml.Serialization;
using Trinity;
using UnityEngine;



[Serializable]
public class MGMCodesSave : BaseSave<MGMCodesSave, MGMCodesSave.Controller>
{
	public XmlDictionary<string, int> mgmCodes = new XmlDictionary<string, int>();

	public class Controller
		: BaseController
	{
		public Controller()
			: base()
		{

		}

		public bool HasCode(string item)
		{
			return _save.mgmCodes.ContainsKey(item);
		}

		public void AddCode(string item)
		{
			if (!_save.mgmCodes.ContainsKey(item))
				_save.mgmCodes.Add(item, 1);

			// Raised even when the code was already present.
			flush = true;
		}
	}


}
