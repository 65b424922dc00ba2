/*
 * Base class for animations that drive a shader on NGUI widgets. OnPlay creates one new material
 * from the subclass's shader. It swaps that material into each widget that currently uses a
 * different shader, covering children or only this object, and collects every affected material in
 * a set. Subclasses write shader parameters into that set on each update. OnStop reverts the swaps
 * and drops the set, so materials is null outside of play.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIAnimationShader : UIAnimation
{
	private Shader _cachedShader;

	public Material specifiedMaterial;
	public bool animateChildren = true;

	private List<NUIChangeShader> _changeShaders;

	protected abstract string GetShaderName();
	
	protected Shader shader
	{
		get
		{
			if (_cachedShader == null)
			{
				// A null result is not cached, so Find is tried again on the next access.
				_cachedShader = Shader.Find(GetShaderName());
			}
			return _cachedShader;
		}
	}

	protected HashSet<Material> materials
	{
		get;
		private set;
	}

	public void AddMaterial(Material m)
	{
		// The set only exists during play, and only materials that already use this animation's
		// shader are accepted.
		if (m != null && m.shader == shader)
		{
			materials.Add(m);
		}
	}

	protected override void OnPlay()
	{
		// If the shader is not found, nothing is swapped and materials is never created.
		if (shader != null)
		{
			Material newMaterial = new Material(shader);
			// Passing false to GetComponentsInChildren skips inactive children.
			UIWidget[] widgets = animateChildren ? GetComponentsInChildren<UIWidget>(false) : GetComponents<UIWidget>();
			_changeShaders = new List<NUIChangeShader>(widgets.Length);
			materials = new HashSet<Material>();
			foreach (UIWidget w in widgets)
			{
				if (w.material == null)
				{
					continue;
				}
				if (w.material.shader != shader)
				{
					NUIChangeShader cs = NUIChangeShader.Apply(w, newMaterial);
					_changeShaders.Add(cs);
					if (cs.material != null)
					{
						materials.Add(cs.material);
					}
				}
				else
				{
					materials.Add(w.material);
				}
			}
			// The inspector material is included only if it already uses the same shader.
			AddMaterial(specifiedMaterial);
		}
	}

	protected override void OnStop()
	{
		foreach (NUIChangeShader c in _changeShaders)
		{
			c.Revert();
		}
		materials = null;
		_changeShaders = null;
	}

	protected override void OnUpdate(float factor)
	{
	}

	/// <summary>
	/// Stops a running animation on quit so that every shader swap is reverted.
	/// </summary>
	void OnApplicationQuit()
	{
		if (isPlaying)
		{
			Stop();
		}
	}
}
