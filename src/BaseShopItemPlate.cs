/*
 * Abstract base for shop item plates: subclasses fill themselves from a shop item in Init and
 * raise onClick with it, while plate width and height are read from a box collider that Awake
 * fetches or adds.
 */
using System;
using UnityEngine;

public abstract class BaseShopItemPlate : NUIElement 
{
	protected BoxCollider _collider = null;

	public Action<BaseShopItem> onClick;

	public abstract void Init( BaseShopItem item );

	/// <summary>
	/// The variable starts as null because a ref argument must be definitely assigned before the
	/// ref-based lookup is called.
	/// </summary>
	protected void GetComponent<T>(out T component, string path) where T : Component
	{
		component = null;
		GetComponent(ref component, path);
	}

	public virtual void SetNumber(int number)
	{
	}

	public virtual void PlayAppearAnimation(float delay)
	{
	}

	public virtual void StopAllAnimations()
	{
	}

	/// <summary>
	/// Relies on Awake having run first, since _collider is null until then.
	/// </summary>
	public virtual float GetWidth()
	{
		return _collider.size.x;
	}

	public virtual float GetHeight()
	{
		return _collider.size.y;
	}

	protected virtual void Awake()
	{
		this._collider = Util.GetOrAddComponent<BoxCollider>(this.gameObject);
	}
}
