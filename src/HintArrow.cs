using UnityEngine;

/// The arrow that floats above a task's target and shows the player where to go.
public class HintArrow : MonoBehaviour
{
	public float height = 2f;
	public float bobAmplitude = 0.25f;
	public float bobSpeed = 2f;
	public float turnSpeed = 90f;

	/// puts an arrow (the prefab "HintArrow") above the target, as its child
	public static GameObject Create(GameObject target)
	{
		GameObject arrow = Util.CreateGameObject("HintArrow");
		arrow.transform.parent = target.transform;
		arrow.transform.localPosition = Vector3.up * arrow.GetComponent<HintArrow>().height;
		arrow.transform.localRotation = Quaternion.identity;
		return arrow;
	}

	void Update()
	{
		Transform t = transform;
		t.localPosition = Vector3.up * (height + bobAmplitude * Mathf.Sin(Time.time * bobSpeed));
		t.Rotate(0f, turnSpeed * Time.deltaTime, 0f, Space.World);
	}
}
