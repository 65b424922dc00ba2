/*
 * Eases this camera toward an anchor given by SetAnchor, which must run before the first Update;
 * Toggle only enables or disables the Camera component.
 */
using UnityEngine;

public class HomeRobocopCamera : MonoBehaviour
{
	private Transform _anchor = null;
	private Transform _lookAt = null;
	
	private Camera _camera = null;
	
	public float positionDamping = 10.0f;
	public float rotationDamping = 10.0f;
	
	private void Awake()
	{
		_camera = GetComponent<Camera>();
	}
	
	public void Toggle(bool show)
	{
		_camera.enabled = show;
	}
	
	public void SetAnchor(Transform anchor, Transform lookAt)
	{
		_anchor = anchor;
		_lookAt = lookAt;
	}
	
	/// <summary>
	/// The factor is deltaTime times damping, so at 60 fps with damping 10 each frame closes about
	/// a sixth of the remaining gap.
	/// </summary>
	private void Update()
	{
		// Position
		transform.position = Vector3.Lerp(transform.position, _anchor.position, Time.deltaTime * positionDamping);
		
		// Rotation
		transform.rotation = Quaternion.Lerp(transform.rotation, _anchor.rotation, Time.deltaTime * rotationDamping);
	}
}
