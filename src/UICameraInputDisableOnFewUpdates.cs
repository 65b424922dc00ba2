using UnityEngine;

/// Added to the UI camera when the screen changes: the camera takes no touches for a few updates, so the touch that
/// changed the screen does not reach the new one. Removes itself after.
public class UICameraInputDisableOnFewUpdates : MonoBehaviour
{
	public int updatesCount = 3;

	private UICamera _uiCamera;
	private int _updatesLeft;

	void Awake()
	{
		foreach (var other in GetComponents<UICameraInputDisableOnFewUpdates>())
		{
			if (other != this)
			{
				other._updatesLeft = Mathf.Max(other._updatesLeft, updatesCount);
				Destroy(this);
				return;
			}
		}

		_updatesLeft = updatesCount;
		_uiCamera = GetComponent<UICamera>();
		if (_uiCamera != null)
		{
			_uiCamera.enabled = false;
		}
	}

	void Update()
	{
		if (--_updatesLeft <= 0)
		{
			Destroy(this);
		}
	}

	void OnDestroy()
	{
		if (_uiCamera != null)
		{
			_uiCamera.enabled = true;
		}
	}
}
