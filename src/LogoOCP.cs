using UnityEngine;

/// The spinning OCP logo, drawn by a camera of its own.
public class LogoOCP : NUIElement
{
	/// full turns a second
	public float rotateAnimSpeed = 1f;
	/// full turns of one rotation
	public int rotatesCount = 1;
	/// whether a rotation starts again when it ends
	public bool rotaionLoop = false;

	private Camera _logoCamera;
	private Transform _logo;
	private GameObject _smoke;

	private bool _isRotating;
	private float _angle;

	public Camera logoCamera
	{
		get { return _logoCamera; }
	}

	void Awake()
	{
		GetComponent(ref _logoCamera, "Camera");
		GetComponent(ref _logo, "Camera/Logo");
		_smoke = cachedTransform.Find("Camera/Smoke").gameObject;
	}

	protected override void OnActivate()
	{
		_logoCamera.enabled = true;
		base.OnActivate();
	}

	protected override void OnDeactivate()
	{
		StopRotation();
		base.OnDeactivate();
	}

	/// places the logo in front of its camera
	public void SetLogoPos(float x, float y, float distance)
	{
		_logo.localPosition = new Vector3(x, y, distance);
	}

	public void ToggleSmoke(bool on)
	{
		_smoke.SetActive(on);
	}

	public void PlayRotation()
	{
		_angle = 0f;
		_isRotating = true;
	}

	private void StopRotation()
	{
		_isRotating = false;
		_angle = 0f;
		_logo.localRotation = Quaternion.identity;
	}

	void Update()
	{
		if (!_isRotating)
		{
			return;
		}

		float total = 360f * Mathf.Max(1, rotatesCount);
		_angle += 360f * rotateAnimSpeed * Time.deltaTime;
		if (_angle >= total)
		{
			if (rotaionLoop)
			{
				_angle -= total;
			}
			else
			{
				StopRotation();
				return;
			}
		}
		_logo.localRotation = Quaternion.Euler(0f, _angle, 0f);
	}
}
