// Part of the AInAppPurchase stand-in: a hidden object that gives the store's answers on the next frame, as a store
// answers after the request has returned.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
	sealed class StoreAnswer : MonoBehaviour
	{
		static StoreAnswer instance;
		readonly Queue<Action> answers = new Queue<Action>();

		public static void Later(Action answer)
		{
			if (instance == null)
			{
				var go = new GameObject("AInAppPurchase");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<StoreAnswer>();
			}
			instance.answers.Enqueue(answer);
		}

		void Update()
		{
			int count = answers.Count;
			for (int i = 0; i < count; i++)
				answers.Dequeue()();
		}
	}
}
