// Stand-in for the Zenmetor framework's ZenmetorUnity.MemoryFiller debug component (fills the device's memory to test
// low-memory behaviour): there is no device memory to fill here, so it only says so in the log.
using UnityEngine;

namespace ZenmetorUnity
{
	public class MemoryFiller : MonoBehaviour
	{
		void Start()
		{
			Debug.Log("MemoryFiller: no device memory to fill");
		}
	}
}
