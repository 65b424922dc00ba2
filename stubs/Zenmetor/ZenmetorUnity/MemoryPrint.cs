// Stand-in for the Zenmetor framework's ZenmetorUnity.MemoryPrint debug tool: writes the managed memory in use to the
// log (there is no engine memory profiler here).
using System;
using UnityEngine;

namespace ZenmetorUnity
{
	public static class MemoryPrint
	{
		public static void PrintAll()
		{
			Debug.Log("MemoryPrint: managed memory " + (GC.GetTotalMemory(false) / 1024) + " KB");
		}
	}
}
