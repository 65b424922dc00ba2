/*
 * Base class for UI pieces created through the element manager. Create asks the manager for an
 * instance by prefab name, records that path, marks the element active and calls OnActivate.
 * Elements form a tree through AttachElement and DetachElement, and each one tracks temporary
 * components added to its game object. Remove tears down in a fixed order: children, then
 * temporary components, then the parent link, then OnDeactivate if the element was active, and
 * finally the hand-off to the manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class NUIElement : MonoBehaviour
{
	private static NUIElementManager manager
	{
		get
		{
			return Singleton.nui.elementManager;
		}
	}
	private Transform _transform;
	private NUIElement parent
	{
		get;
		set;
	}
	public string prefabPath
	{
		get;
		private set;
	}
	public bool isActivated
	{
		get;
		private set;
	}
    /// <summary>
    /// Defaults to true; subclasses may override it.
    /// </summary>
    public virtual bool IsCached()
    {
        return true;
    }

	public NUIElement()
	{
		isActivated = false;
	}

    /// <summary>
    /// Clears the stored prefab path that Create recorded.
    /// </summary>
    public void DisableCaching()
    {
        prefabPath = null;
    }

	List<NUIElement> _childs = new List<NUIElement>();
	List<Component> _tempComponents = new List<Component>();

	virtual protected void OnActivate()
	{
	}
	virtual protected void OnDeactivate()
	{
	}

	static protected T Create<T>() where T: NUIElement
	{
		// Type.Name leaves out the namespace, while AttachElement<T>() uses ToString, which
		// includes it. The two strings match only for types in the global namespace.
		return Create<T>(typeof(T).Name);
	}

	static protected T Create<T>(string elementPrefab) where T: NUIElement
	{
		var newElement = manager.CreateElement<T>(elementPrefab);
        // Set after the manager returns, so it replaces any path from an earlier use of the
        // instance.
        newElement.prefabPath = elementPrefab;
		newElement.parent = null;
		newElement.isActivated = true;
		newElement.OnActivate();
		return newElement;
	}

	virtual public void Remove()
	{
		// The parent is cleared before child.Remove. Otherwise the child would call DetachElement
		// and change _childs while this loop is still iterating over it.
		foreach (var child in _childs)
		{
			child.parent = null;
			child.Remove();
		}
		_childs.Clear();

		// Unity's overloaded == treats components that were already destroyed as null, so those
		// are just dropped from the list.
		while(_tempComponents.Count > 0)
		{
            if (_tempComponents[0] != null)
            {
                Destroy(_tempComponents[0]);
            }
            _tempComponents.RemoveAt(0);
		}

		if (parent != null)
		{
			parent.DetachElement(this);
		}

		// A second Remove skips OnDeactivate because the flag is already false, but it still calls
		// manager.RemoveElement.
		bool wasActivated = isActivated;
		isActivated = false;

		if(wasActivated)
            OnDeactivate();

		manager.RemoveElement(this);
	}

	public void AttachElement(NUIElement element)
	{
		// An element that already has a parent is moved here rather than shared between parents.
		if (element.parent != null)
		{
			element.parent.DetachElement(element);
		}
		_childs.Add(element);
		element.parent = this;
	}
	public T AttachElement<T>(string prefabPath, Transform parent) where T: NUIElement
	{
		T element = AttachElement<T>(prefabPath);
		Util.SetParentAndReset(element.cachedTransform, parent);
		return element;
	}
	public T AttachElement<T>(string prefabPath) where T: NUIElement
	{
		T element = Create<T>(prefabPath);
		AttachElement(element);
		return element;
	}
	public T AttachElement<T>() where T : NUIElement
	{
		return AttachElement<T>(typeof(T).ToString());
	}
	public T AttachElement<T>(Transform parent) where T : NUIElement
	{
		return AttachElement<T>(typeof(T).ToString(), parent);
	}
	public T AttachPrefab<T>(string prefabPath, Transform parent) where T: Component
	{
		// Attaches a plain element for the prefab and returns its T component, which is null if
		// the prefab lacks one.
		return AttachElement<NUIElement>(prefabPath, parent).GetComponent<T>();
	}
	public T AttachPrefab<T>(string prefabPath) where T: Component
	{
		return AttachElement<NUIElement>(prefabPath).GetComponent<T>();
	}
	public void DetachElement(NUIElement element)
	{
		_childs.Remove(element);
		element.parent = null;
	}

	public T AddTempComponent<T>() where T: Component
	{
		// Registered as temporary, so Remove destroys it.
		T component = gameObject.AddComponent<T>();
		RegisterTempComponent(component);
		return component;
	}
	public void RegisterTempComponent(Component c)
	{
		_tempComponents.Add(c);
	}

	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}


	protected void GetComponent<T>(ref T component, string path) where T: Component
	{
		Util.GetComponent<T>(this, ref component, path);
	}

	protected void PositionObject(NUIElement obj, Transform parent, Vector3 localPos)
	{
		PositionObject(obj.transform, parent, localPos);
	}
	protected void PositionObject(Transform obj, Transform parent, Vector3 localPos)
	{
		Util.SetParentAndReset(obj, parent, localPos);
	}
	protected void SetZOrder(Component c, int zOrder)
	{
        // Mathf.Min clamps positive orders to zero. For example, zOrder -1 gives local z -5, while
        // zOrder 3 gives 0.
        const float ZOrderDelta = 5f;
		Util.SetLocalZ(c.transform, Mathf.Min(0, zOrder) * ZOrderDelta);
	}
	protected void LayoutRelative(Component c, UIAnchorCustom.Side side, float offsetX, float offsetY, UIWidget container)
	{
		Layout(c, side, offsetX, offsetY, UIAnchorCustom.OffsetType.Relative, container);
	}
	
	protected void LayoutAbsolute(Component c, UIAnchorCustom.Side side, float offsetX, float offsetY, UIWidget container)
	{
		Layout(c, side, offsetX, offsetY, UIAnchorCustom.OffsetType.Absolute, container);
	}

	protected void Layout(Component c, UIAnchorCustom.Side side, float offsetX, float offsetY, UIAnchorCustom.OffsetType offsetType, UIWidget container)
	{
		// The anchor is registered as temporary so that Remove destroys it with the element.
		var a = c.gameObject.AddComponent<UIAnchorCustom>();
		a.offset = new Vector2(offsetX, offsetY);
		a.offsetType = offsetType;
		a.widgetContainer = container;
		a.side = side;

		RegisterTempComponent(a);
	}

	protected UILabel AttachLabel(float textSize)
	{
		return AttachLabel(textSize, 0, cachedTransform);
	}
	
	protected UILabel AttachLabel(float textSize, int lineWidth)
	{
		return AttachLabel(textSize, lineWidth, cachedTransform);
	}
	protected UILabel AttachLabel(float textSize, int lineWidth, Transform parent)
	{
		// Labels come from the SimpleLabel prefab with caching disabled. The shorter overloads
		// pass lineWidth 0, and z order -1 places the label at local z -5.
		var element = AttachElement<NUIElement>("SimpleLabel", parent);
        element.DisableCaching();
		UILabel label = element.GetComponent<UILabel>();
		UIUtil.SetFontSize(label, textSize);
		label.lineWidth = lineWidth;
		label.pivot = UIWidget.Pivot.Center;

		SetZOrder(label, -1);
		
		return label;
	}
}
