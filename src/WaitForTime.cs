/// <summary>
/// Sends OnTaskCompleted upward time seconds after receiving OnActivate.
/// </summary>
public class WaitForTime : UnityEngine.MonoBehaviour {
	public float time = 10.0f;

	void OnActivate() {
		Invoke("Done", time);
	}

	void Done() {
		SendMessageUpwards("OnTaskCompleted");
	}
}
