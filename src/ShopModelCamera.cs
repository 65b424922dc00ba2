using UnityEngine;

/// The shop screen's camera that shows the selected item's model in front of it.
public class ShopModelCamera : MonoBehaviour
{
	private GameObject _model;

	public void SetModel(WeaponData data)
	{
		if (data == null)
		{
			SetModelFromResource(string.Empty, Vector3.zero, Vector3.zero, Color.white);
			return;
		}
		SetModelFromResource(data.modelPath, Util.StringToVector(data.shopScreenPos1), Util.StringToVector(data.shopScreenAngle1), Color.white);
	}

	/// shows the model prefab at resourcePath (none for an empty path) at the position and angles, tinted
	public void SetModelFromResource(string resourcePath, Vector3 position, Vector3 eulerAngles, Color color)
	{
		if (_model != null)
		{
			Destroy(_model);
			_model = null;
		}

		if (string.IsNullOrEmpty(resourcePath))
		{
			return;
		}

		_model = Util.CreateGameObject(resourcePath);
		if (_model == null)
		{
			return;
		}

		Transform t = _model.transform;
		t.parent = transform;
		t.localPosition = position;
		t.localEulerAngles = eulerAngles;
		t.localScale = Vector3.one;
		_model.SetLayer(gameObject.layer);

		foreach (Renderer r in _model.GetComponentsInChildren<Renderer>(true))
		{
			r.material.color = color;
		}
	}
}
