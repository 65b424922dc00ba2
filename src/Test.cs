/*
 * An empty MonoBehaviour whose nested C accepts two-argument collection initializers, plus an
 * empty subclass.
 */
using UnityEngine;
using System.Collections;

public class Test : MonoBehaviour {

	void Start () {
	
	}

	class C : IEnumerable
	{
		public void Add(int a, int b){}
		public IEnumerator GetEnumerator()
		{
			yield break;
		}
	}
}

public class Test2 : Test
{
	
}
