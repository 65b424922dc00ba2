using System.Collections.Generic;
using UnityEngine;

/// Switches off the widgets of a clipped panel while they are out of its clip area, and on again when they come in.
public class UIPanelOffscreenDisabler : MonoBehaviour
{
	/// distance beyond the clip area at which a widget is still kept on
	public float margin = 100f;

	private UIPanel _panel;
	private Transform _transform;
	private readonly List<UIWidget> _widgets = new List<UIWidget>();
	private readonly List<UIWidget> _disabled = new List<UIWidget>();

	void Awake()
	{
		_panel = GetComponent<UIPanel>();
		_transform = transform;
	}

	/// takes the widgets the panel holds now
	public void Init()
	{
		Clear();
		_widgets.AddRange(GetComponentsInChildren<UIWidget>(true));
		UpdateWidgets();
	}

	/// switches on again what it switched off and forgets the widgets
	public void Clear()
	{
		foreach (UIWidget widget in _disabled)
		{
			if (widget != null)
			{
				widget.enabled = true;
			}
		}
		_disabled.Clear();
		_widgets.Clear();
	}

	void LateUpdate()
	{
		UpdateWidgets();
	}

	private void UpdateWidgets()
	{
		Vector4 clip = _panel.clipRange;
		if (clip.z <= 0f || clip.w <= 0f)
		{
			return;
		}

		foreach (UIWidget widget in _widgets)
		{
			if (widget == null)
			{
				continue;
			}

			Transform t = widget.cachedTransform;
			Vector3 pos = _transform.InverseTransformPoint(t.position);
			Vector3 size = t.localScale;
			bool inside = Mathf.Abs(pos.x - clip.x) <= (clip.z + size.x) * 0.5f + margin
				&& Mathf.Abs(pos.y - clip.y) <= (clip.w + size.y) * 0.5f + margin;

			bool switchedOff = _disabled.Contains(widget);
			if (inside && switchedOff)
			{
				widget.enabled = true;
				_disabled.Remove(widget);
			}
			else if (!inside && !switchedOff && widget.enabled)
			{
				widget.enabled = false;
				_disabled.Add(widget);
			}
		}
	}
}
